/*
 * Keeps a card's health display and damage badge in step with the match state. The health half
 * places a health view under one of two holders. It keeps one live instance and rebuilds it only
 * when the card switches between full and small view. The damage half keeps a running total in
 * tens (one damage counter is 10). It pushes that total into the card's DAMAGE badge through
 * RefreshDamage, either animated through ApplyDamageFX or shown at once. All badge calls go
 * through card.view.badges, so Init or the serialized card reference must be set before any other
 * call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MatchLogic;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine.Rendering;

public class Card3DHealth : MonoBehaviour
{
	[Header("References")]
	[SerializeField] private Card3DHealthView healthTemplate;
	[SerializeField] private Transform healthHolder;
	[SerializeField] private Transform healthCondensedHolder;

	/// <summary>
	/// The single live clone of healthTemplate; null while hidden.
	/// </summary>
	private Card3DHealthView healthView;

	[SerializeField] private Card3D card;

	/// <summary>
	/// Tracks which holder the live view sits under, so CreateHealthView can tell when it must
	/// rebuild.
	/// </summary>
	private HealthMode currentHealthMode = HealthMode.HIDDEN;
	/// <summary>
	/// Damage total in tens, clamped to zero or above by ModifyDamageTotal.
	/// </summary>
	private int currentTensDamage = 0;

	public void Init(Card3D card)
	{
		this.card = card;
	}

	public void ShowMaxHealth()
	{
		// Cards whose isDaldedor flag is false never show health; any existing view is torn down.
		if (!card.isDaldedor)
		{
			HideMaxHealth();

			return;
		}

		// Once showing, the mode is kept here; RefreshHealth then sets the mode from the current
		// view mode in any case.
		this.currentHealthMode = currentHealthMode == HealthMode.HIDDEN // if wasn't already showing
			? card.view.cardViewMode == CardViewMode.SMALL
				? HealthMode.SHOWING_CONDENSED
				: HealthMode.SHOWING : currentHealthMode; // else leave the existing show mode

		RefreshHealth();
	}

	public void RefreshHealth()
	{
		if (currentHealthMode == HealthMode.HIDDEN)
		{
			return;
		}

		var isNormalHealth = true;
		// A single AutodamageNeg status is enough to mark the health as not normal, so the loop
		// stops at the first match.
		foreach (var status in card.cardInfo.negsStatusEffects)
		{
			if (status.statusEffect.statusEffectType == StatusEffectKey.AutodamageNeg)
			{
				isNormalHealth = false; 
				break;
			}
		}
		
		var healthData = new Card3DHealthView.HealthData
		{
			health = card.cardInfo.totalHP,
			isNormalHealth = isNormalHealth,
			isCondensed = card.view.cardViewMode == CardViewMode.SMALL,
			energyTypes = card.SortedEnergyTypes
		};

		// Must run before currentHealthMode is updated, because CreateHealthView compares the
		// requested layout against the old mode. Example: mode SHOWING with the card now SMALL
		// destroys the view and re-instantiates it under healthCondensedHolder.
		this.CreateHealthView(healthData.isCondensed);
		this.currentHealthMode = healthData.isCondensed ? HealthMode.SHOWING_CONDENSED : HealthMode.SHOWING;

		healthView.SetHealth(healthData);
	}

	public void HideMaxHealth()
	{
		currentHealthMode = HealthMode.HIDDEN;
		DestroyHealthView();
	}

	void CreateHealthView(bool isCondensed)
	{
		// True when the requested layout differs from the one recorded in currentHealthMode,
		// including when that mode is HIDDEN.
		var creatingViewForOppositeMode = (isCondensed && this.currentHealthMode != HealthMode.SHOWING_CONDENSED)
			|| (!isCondensed && !(this.currentHealthMode == HealthMode.SHOWING));

		if (!healthView || creatingViewForOppositeMode)
		{
			DestroyHealthView();

			healthView = Instantiate(healthTemplate, isCondensed ? healthCondensedHolder : healthHolder);
		}
	}

	private void DestroyHealthView()
	{
		if (healthView)
		{
			Destroy(healthView.gameObject);
			healthView = null;
		}
	}

	public void SetNextDamageApplicationStartingPoint(Vector3 startPos, Vector3 startScale)
	{
		// Ensures a DAMAGE badge exists, hidden, before casting it to DamageBadge to override
		// where its next counter animation starts.
		if (!this.card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE))
		{
			card.view.badges.AddBadge(Card3DBadges.BadgeType.DAMAGE);
			card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE).Hide();
		}

		((DamageBadge)card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE)).OverrideInitialCounterStartingPoint(startPos, startScale);
	}

	public void PointArrowAtElement(int element)
	{
		if (healthView)
		{
			this.healthView.PointArrowAtElement(element);
		}
	}

	//update damage, can use damageTotolCounter to set to a specific damage value OR use value to modify total damage where total remains >= 0;
	public void SetDamageTotal(int finalTensDamageAmount, Action onDamageFXComplete = null)
	{
		// Converts an absolute target into a delta. Example: current 30, target 10 gives
		// ModifyDamageTotal(-20).
		int currentTensDamage = GetCurrentTensDamage();
		this.ModifyDamageTotal(finalTensDamageAmount - currentTensDamage, true, onDamageFXComplete);
	}

	public void ModifyDamageTotal(int tensDamageChange, bool showDamageFX = true, Action onDamageFXComplete = null)
	{
		var prevTensDamage = this.currentTensDamage;
		this.currentTensDamage += tensDamageChange;
		// Example: 30 plus -50 gives -20, which is clamped to 0.
		this.currentTensDamage = Mathf.Max(this.currentTensDamage, 0);

		// When damage rises from zero with FX requested, the freshly added badge is hidden, and
		// its display is left to ApplyDamageFX.
		this.RefreshDamage(prevTensDamage == 0 && showDamageFX, true, false);

		if (!card.view.badges)
		{
			if (onDamageFXComplete != null)
			{
				onDamageFXComplete();
			}
			return;
		}

		if (showDamageFX)
		{
			// A total that reaches zero queues badge removal for after the FX. Adding
			// onDamageFXComplete to a null delegate yields that callback alone.
			var callOnCompleteAfterRemove = currentTensDamage == 0
				? new Action(this.RemoveDamageBadge)
				: null;

			if (onDamageFXComplete != null)
			{
				callOnCompleteAfterRemove += onDamageFXComplete;
			}

			card.view.badges.ApplyDamageFX(tensDamageChange, callOnCompleteAfterRemove);
		}
		else
		{
			// Without FX, text queued by a delayed AddBadge is applied straight away.
			var abstractDamageBadge = card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE);
			if (abstractDamageBadge)
			{
				abstractDamageBadge.ApplyPendingText();
			}

			if (onDamageFXComplete != null)
			{
				onDamageFXComplete();
			}
		}
	}

	public void UpdateDamageFromSavedCardInfo()
	{
		if (card.cardInfo != null)
		{
			// Saved counters become tens, for example 4 counters give 40. A zero total leaves the
			// badge untouched.
			this.currentTensDamage = card.cardInfo.damageCounters * 10;
		}

		// This exists to be used for replays so we dont need the delayed text applicaiton and damage fx. 
		// This isn't exclusively used for replays. It is also used to update the Bench animation when Bench state recreated (ChooseOneBehaviour, etc)
		if (this.currentTensDamage > 0)
		{
			this.RefreshDamage(false,false, true);
		}
	}

	public void RefreshDamage(bool hideSpawnedBadge, bool delayTextApplication, bool removeZeroedDamage)
	{
		if (!card.view.badges)
		{
			return;
		}

        if (this.currentTensDamage > 0)
        {
            //create status application but only if we're not a damaged card (avoid duplicate status applications for daldedor attacks)
            if (!card.IsDamage)
            {
                if (card.cardInfo.negsStatusEffects.Count > 0)
                {
                    ManagerSingleton<FXManager>.instance.SpawnStatusApplicationFXEvent(StatusApplicationType.Damage, 1f, card.transform);
                }
            }

			card.view.badges.AddBadge(Card3DBadges.BadgeType.DAMAGE, this.currentTensDamage.ToString(), delayTextApplication);

			if (hideSpawnedBadge)
			{
				this.HideDamageBadgeForCard();
			}
		}
		else
		{
			// At zero, the badge is either removed or kept hidden showing "0".
			if (removeZeroedDamage)
			{
				this.RemoveDamageBadge();
			}
			else
			{
				card.view.badges.AddBadge(Card3DBadges.BadgeType.DAMAGE, this.currentTensDamage.ToString());
				this.HideDamageBadgeForCard();
			}
		}
	}

	//immediately change the damage value without any attempts to animate it. used for simple scenarios like putting a benched daldedor into the discard while playing devolve or going cards with active stats.
	public void UpdateDamageDisplayImmediate(int tensDamage)
	{
        this.currentTensDamage = tensDamage;
		this.RefreshDamage(false, false, true);
	}

	void HideDamageBadgeForCard()
	{
		var damageBadge = (DamageBadge)card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE);
		if (damageBadge)
		{
			damageBadge.Hide();
		}
	}

	void RemoveDamageBadge()
	{
		card.view.badges.RemoveBadge(Card3DBadges.BadgeType.DAMAGE);
	}

	public void SpawnHiddenDamageBadge()
	{
		card.view.badges.AddBadge(Card3DBadges.BadgeType.DAMAGE, this.currentTensDamage.ToString());
		card.view.badges.GetBadge(Card3DBadges.BadgeType.DAMAGE).Hide();
	}

	public void ClearDamage()
	{
        this.currentTensDamage = 0;
		this.RefreshDamage(false, false, true);
	}

	public int GetCurrentTensDamage()
	{
		return currentTensDamage;
	}

	public int GetCurrentDamageCounters()
	{
		// Integer division drops any remainder, for example 35 gives 3.
		return currentTensDamage / 10;
	}

	private enum HealthMode
	{
		HIDDEN,
		SHOWING,
		SHOWING_CONDENSED,
	}
}
