/*
 * Animates damage and heal changes on a card's damage badge. ApplyDamageFX starts a coroutine on a
 * shared runner that spawns a temporary copy of the badge, moves it between positions from the
 * match's paths, then despawns it. The real badge's text is updated through ApplyPendingText, so
 * the new value must already be pending. Damage moves the copy onto the badge before updating
 * text; a heal updates text first and shrinks the copy away. A counter effect is spawned for the
 * amount and despawned after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using LANNOLIX.Coroutines;
using Animator = UnityEngine.Animator;

public class DamageBadge : Card3DBadge
{
    [SerializeField] private Animator damageBadgeAnimation;
    [SerializeField] private CardHighlightView highlightView;
    public CardHighlightView HighlightView { get { return highlightView; } }
    /// <summary>
    /// Set by OverrideInitialCounterStartingPoint and cleared at the end of the next animation, so
    /// an override covers one damage event only.
    /// </summary>
    private bool overrideStartingInfo;
    private Vector3 overriddenStartingPos;
    private Vector3 overriddenStartingScale;
    private Transform spawnedDamageFX;

    /** applies damage visual effect **/
    public void ApplyDamageFX(int amount, System.Action onDamageFXComplete) {
		if(ManagerSingleton<ResourceManager>.instance == null) {
			return;
		}
        AnywhereCoroutine.Instance.StartCoroutine(ApplyDamageAnimCo(amount, onDamageFXComplete));
    }

    //spawns the damage counter effect
    private void SpawnDamageFX(int amount)
    {
        // Spawned at a distant position, then reparented to this badge and reset to its local
        // origin.
        Transform damageFX = PoolManager.Pools["FX"].Spawn(
            ManagerSingleton < ResourceManager > .instance._damageFXCounterPrefab,
            new Vector3(0, 1000, 0),
            Quaternion.identity);

        if (damageFX)
        {
            spawnedDamageFX = damageFX;
            damageFX.SetParent(transform);
            damageFX.transform.ClearLocalTransform();
            DamageCounterController counter = damageFX.GetComponent<DamageCounterController>();
            if (counter)
            {
                counter.Initialize(amount);
            }

            if (amount >= 0)
            {
                AnywhereCoroutine.Instance.StartCoroutine(DespawnFxAfterDelay(3));
            }
        }
    }

    private IEnumerator DespawnFxAfterDelay(float time_s)
    {
        // The effect is captured before waiting, so a newer effect spawned meanwhile is neither
        // despawned nor cleared from the field.
        Transform fx = spawnedDamageFX;
        yield return new WaitForSeconds(time_s);
        
        if(fx)
        {
            ManagerSingleton<FXManager>.instance._FXPool.Despawn(fx, ManagerSingleton<FXManager>.instance._FXPool.transform);
            if (spawnedDamageFX == fx)
            {
                spawnedDamageFX = null;
            }
        }
    }


    //animate the damage phantom, then turn off
    private IEnumerator ApplyDamageAnimCo(int damageAmount, System.Action onDamageFxComplete) {
        bool isHeal = damageAmount < 0;
        // The copy comes from prefab slot 0, the DAMAGE type, and shares this badge's parent, so
        // path positions and the overridden start are in the same local space.
        DamageBadge animatedDamage =
            (DamageBadge)PoolManager.Pools["Badges"].Spawn(ManagerSingleton<ResourceManager>.instance._badgesPrefab[0],
                    transform.parent).GetComponent<Card3DBadge>();
        animatedDamage.SetText(Mathf.Abs(damageAmount).ToString());
        Transform animBadgeTransform = animatedDamage.transform;
        animBadgeTransform.ClearLocalTransform();
        var paths = MatchManager.instance.paths;


        
        // With an override the animator is disabled and the copy's scale is lerped from the
        // overridden scale instead.
        animatedDamage.SetAnimatorEnabled(!overrideStartingInfo);
        var startScale = overriddenStartingScale;
        var endScale = Vector3.one;
        float duration;
        Vector3 startPos, endPos;
        AnimationCurve motionCurve;
        if (isHeal) {
            startPos = paths.coveringStaticBadgePos;
            endPos = paths.healDamageBadgeEndPos;
            duration = paths.healDamageAnimDuration;
            motionCurve = paths.detachCurve;


            animatedDamage.PlayShrinkAnimation();
            ApplyPendingText();
            SpawnDamageFX(damageAmount);
        } else {
            //addDamage animation
            startPos = overrideStartingInfo ?overriddenStartingPos : paths.addDamageBadgeStartPos;
            endPos = paths.coveringStaticBadgePos;
            duration = paths.addDamageAnimDuration;
            motionCurve = paths.attachCurve;

            if (!overrideStartingInfo)
            {
                animBadgeTransform.localPosition = startPos;
                animatedDamage.PlaySpawnAnimation();
                // Without an override the copy plays its spawn animation at the start position and
                // pauses before moving; with one it starts moving at once.
                yield return new WaitForSeconds(paths.pauseBeforeAttach);
            }
        }

        //lerp animation along a slope from pointA transform to pointB
        for (float t = 0; t < duration; t += Time.smoothDeltaTime) {
            animBadgeTransform.localPosition = Vector3.Lerp(startPos, endPos,
             motionCurve.Evaluate(t / duration));
            if (overrideStartingInfo)
            {
                animBadgeTransform.localScale = Vector3.Lerp(startScale, endScale,
                    motionCurve.Evaluate(t / duration));
            }
            yield return null;
        }

        MatchAudioCollection.instance?.Play(MatchAudioCollection.instance.attachDamageCounter);
        animatedDamage.transform.localPosition = endPos;
        if (overrideStartingInfo)
        {
            animBadgeTransform.localScale = endScale;
        }

        yield return null;

        SpawnPool pool = PoolManager.Pools["Badges"];
        pool.Despawn(animBadgeTransform, pool.transform);
        // Re-shows the real badge if hidden; the Show override declines while both texts are zero.
        if (graphic && !graphic.activeSelf)
        {
            Show();
        }

        if (!isHeal) {
            PlaySettleAnimation();
            ApplyPendingText();
            SpawnDamageFX(damageAmount);
        }

        onDamageFxComplete?.Invoke();
        overrideStartingInfo = false;
    }

    /** Turns the visual of this badge on **/
    public override void Show()
    {
        // Stays hidden only when both shown and pending text are zero, so a pending nonzero value
        // lets the badge appear before ApplyPendingText runs.
        if (IsTextZero() && IsPendingTextZero())
        {
            return;
        }
        base.Show();
    }

    public override void OnRemove()
    {
        if (spawnedDamageFX)
        {
            // The counter effect is detached and deactivated rather than despawned, so it is not
            // destroyed with this badge's game object.
            spawnedDamageFX.SetParent(null);
            spawnedDamageFX.gameObject.SetActive(false);
        }

        base.OnRemove();
    }

    public void SetAnimatorEnabled(bool enableAnim)
    {
        this.damageBadgeAnimation.enabled = enableAnim;
    }

    public void PlaySpawnAnimation()
    {
        this.damageBadgeAnimation.SetTrigger("Spawn");
    }

    public void PlaySettleAnimation()
    {
        this.damageBadgeAnimation.SetTrigger("Settle");
    }

    public void PlayShrinkAnimation()
    {
        this.damageBadgeAnimation.SetTrigger("Shrink");
    }

    public void OverrideInitialCounterStartingPoint(Vector3 worldPos, Vector3 worldScale)
    {
        overrideStartingInfo = true;
        // Converts the world position and scale into the parent's space, where the animated copy
        // moves. Example: world scale (2,2,2) under a parent with lossy scale (4,4,4) gives a
        // start scale of (0.5,0.5,0.5).
        overriddenStartingPos = transform.parent.InverseTransformPoint(worldPos);
        Vector3 parentScale = transform.parent.lossyScale;
        Vector3 localScaleTargetAfterCompensatingParent = new Vector3(
            worldScale.x/parentScale.x,
            worldScale.y/parentScale.y,
            worldScale.z/parentScale.z);
        overriddenStartingScale = localScaleTargetAfterCompensatingParent;
    }
}
