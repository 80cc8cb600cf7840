/*
 * Shows special-condition feedback on a 3D card. For each condition tag it keeps an idle FX
 * transform, a badge for poison or burn, and a looping sound. Applying a tag first clears that
 * tag's existing effect, then spawns an application burst, idle and intro FX, badge and sound.
 * Intro FX despawn on a timer, while idle FX stay in currentEffects until the tag is removed,
 * cleaned up, or moved to another card.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using PathologicalGames;
using LANNOLIX.Audio.Cues;
using UnityEngine;

public class Card3DStatusEffects : MonoBehaviour
{
	public Card3DViewController view;

	/// <summary>
	/// Maps each active condition tag to its spawned idle FX transform. Only one entry exists per
	/// tag.
	/// </summary>
	public Dictionary<SpecialConditionEffect.EffectTag, Transform> currentEffects = new Dictionary<SpecialConditionEffect.EffectTag, Transform>();

	[SerializeField]
	private float specialConditionIntroMaxLifetime = 5f;

	/// <summary>
	/// Only SPECIAL_CONDITION keys act; effectTypeEnum is cast to EffectTag. Exceptions are logged
	/// rather than rethrown, so a failed apply does not break the caller.
	/// </summary>
	public void SetStatusEffect(StatusEffectKey effectClass, int effectTypeEnum, bool on)
	{
		try
		{
			if (effectClass == StatusEffectKey.SPECIAL_CONDITION)
			{
				SpecialConditionEffect.EffectTag effectTag = (SpecialConditionEffect.EffectTag)effectTypeEnum;
				ApplySpecialConditionFeedbackState(effectTag, on);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	private void ApplySpecialConditionFeedbackState(SpecialConditionEffect.EffectTag tag, bool on)
	{
		// Despawning and unregistering first means re-applying a tag replaces its effect, and
		// currentEffects.Add below never meets a duplicate key.
		DespawnEffect(tag);
		if (on)
		{
			ManagerSingleton<FXManager>.instance.SpawnStatusApplicationFXEvent(StatusApplicationType.Apply, 1f, view ? view.transform : null);
			var (idleEffect, introEffect) = SpawnEffect(tag);
			ToggleStatusEffectSFX(tag, playSFX: true);
			if (idleEffect)
			{
				_CoreUtils.ParentAndClear(base.transform, idleEffect);
				currentEffects.Add(tag, idleEffect);
			}
			if (introEffect)
			{
				_CoreUtils.ParentAndClear(base.transform, introEffect);
				// The intro effect is never registered in currentEffects; it despawns after
				// specialConditionIntroMaxLifetime seconds.
				ManagerSingleton<FXManager>.instance.SpawnTimedDespawnEvent(specialConditionIntroMaxLifetime, introEffect);
			}
		}
	}

	public void CleanUpEffects()
	{
		// Entries stay registered during the loop because removing them while enumerating would
		// throw; the whole map is cleared afterwards.
		foreach (KeyValuePair<SpecialConditionEffect.EffectTag, Transform> currentEffect in currentEffects)
		{
			DespawnEffect(currentEffect.Key, unregister: false);
		}
		currentEffects.Clear();
	}

	public void ToggleStatusEffects(bool turnOn)
	{
		foreach (KeyValuePair<SpecialConditionEffect.EffectTag, Transform> currentEffect in currentEffects)
		{
			currentEffect.Value.gameObject.SetActive(turnOn);
		}
	}

	/// <summary>
	/// Adds the poison ("10") or burn ("20") badge, then returns the spawned idle and intro FX for
	/// the tag.
	/// </summary>
	private (Transform, Transform) SpawnEffect(SpecialConditionEffect.EffectTag key)
	{
		if (key == SpecialConditionEffect.EffectTag.POISONED)
		{
			view.badges.AddBadge(Card3DBadges.BadgeType.POISON, "10", delayTextApplication: false);
		}
		if (key == SpecialConditionEffect.EffectTag.BURNED)
		{
			view.badges.AddBadge(Card3DBadges.BadgeType.BURN, "20", delayTextApplication: false);
		}
		return (ManagerSingleton<FXManager>.instance.Spawn(ManagerSingleton<FXManager>.instance.GetStatusConditionIdleFX(key)), ManagerSingleton<FXManager>.instance.Spawn(ManagerSingleton<FXManager>.instance.GetStatusConditionIntroFX(key)));
	}

	/// <summary>
	/// Stops the sound and removes the badge even when no effect is registered. The pooled despawn
	/// and the removal burst happen only for a registered tag.
	/// </summary>
	private void DespawnEffect(SpecialConditionEffect.EffectTag key, bool unregister = true)
	{
		ToggleStatusEffectSFX(key, playSFX: false);
		if (key == SpecialConditionEffect.EffectTag.POISONED)
		{
			view.badges.RemoveBadge(Card3DBadges.BadgeType.POISON);
		}
		if (key == SpecialConditionEffect.EffectTag.BURNED)
		{
			view.badges.RemoveBadge(Card3DBadges.BadgeType.BURN);
		}
		if (currentEffects.ContainsKey(key))
		{
			ManagerSingleton<FXManager>.instance.SpawnStatusApplicationFXEvent(StatusApplicationType.Remove, 1f, view?.transform);
			PoolManager.Pools["FX"].Despawn(currentEffects[key], ManagerSingleton<FXManager>.instance._FXPool.transform);
			if (unregister)
			{
				currentEffects.Remove(key);
			}
		}
	}

	/// <summary>
	/// Takes the source's dictionary instance, copies active badges, and reparents every FX here.
	/// The source then gets a fresh empty map, so its later CleanUpEffects cannot despawn the moved
	/// FX.
	/// </summary>
	public void TransferStatusEffects(Card3DStatusEffects fromEffects)
	{
		currentEffects = fromEffects.currentEffects;
		if (fromEffects.view.badges.BadgeIsActive(Card3DBadges.BadgeType.POISON))
		{
			view.badges.AddBadge(Card3DBadges.BadgeType.POISON, "10", delayTextApplication: false);
		}
		if (fromEffects.view.badges.BadgeIsActive(Card3DBadges.BadgeType.BURN))
		{
			view.badges.AddBadge(Card3DBadges.BadgeType.BURN, "20", delayTextApplication: false);
		}
		foreach (KeyValuePair<SpecialConditionEffect.EffectTag, Transform> currentEffect in currentEffects)
		{
			_CoreUtils.ParentAndClear(base.transform, currentEffect.Value);
		}
		fromEffects.currentEffects = new Dictionary<SpecialConditionEffect.EffectTag, Transform>();
	}

	/// <summary>
	/// Looks the tag up in statusEffectSfx; a null hook does nothing.
	/// </summary>
	private void ToggleStatusEffectSFX(SpecialConditionEffect.EffectTag status_effect, bool playSFX)
	{
		AudioControlHook audioControlHook = MatchAudioCollection.instance.statusEffectSfx[status_effect];
		if (audioControlHook != null)
		{
			if (playSFX)
			{
				MatchAudioCollection.instance?.Play(audioControlHook);
			}
			else
			{
				audioControlHook.Stop();
			}
		}
	}
}
