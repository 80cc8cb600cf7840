/*
 * Keeps at most one badge per BadgeType on a card, spawning badges from the "Badges" pool and
 * stacking them downward from the holder. Each slot of activeBadges is indexed by the BadgeType
 * value, and additions, removals and visibility changes reorder the stack so shown badges sit
 * without gaps. The holder itself moves between big, small and damage-mode positions.
 */
using PathologicalGames;
using UnityEngine;

public class Card3DBadges : MonoBehaviour {
    public enum BadgeType {
        DAMAGE,
        POISON,
        BURN,
        BUFF,
        DEBUFF
    }

    /** poolName for spawning badges from **/
    private const string poolName = "Badges";

    /** local position for the large mode of the badging system **/
    [Header("Variables")]
    [SerializeField]
    private Vector3 bigLocalPos;
    /** local pos for the small mode of the badging system **/
    [SerializeField]
    private Vector3 smallLocalPos;

    [SerializeField]
    private Vector3 damageCardPos = Vector3.zero;

    [SerializeField]
    private float damageCardSize = 3;

    /** array of active badges on this card **/
    private Card3DBadge[] activeBadges = new Card3DBadge[5];

    private void Awake() {
        TransitionHolders(true);
    }

    /** applies the visual effect of damage to the card **/
    public void ApplyDamageFX(int damageAmount, System.Action onFXcomplete) {
        // Slot 0 is DAMAGE; the cast relies on the badge spawned for that type being a
        // DamageBadge.
        DamageBadge d = (DamageBadge)activeBadges[0];
        if (d != null) {
            d.ApplyDamageFX(damageAmount, onFXcomplete);
        }
    }

    /** returns this cards badges to a default state, moves the holder to an appropriate spot **/
    public void TransitionHolders(bool toBig) {
        transform.localPosition = toBig ? bigLocalPos : smallLocalPos;
        ReorderBadges();
    }

    public void AddBadge(BadgeType type, string text = "", bool delayTextApplication = false) {
        int typeNum = (int)type;
        Card3DBadge badge = activeBadges[typeNum];
        if(badge == null) {
            // The prefab is picked by the same index as the slot, so _badgesPrefab must follow
            // BadgeType order.
            badge = PoolManager.Pools[poolName].Spawn(ManagerSingleton<ResourceManager>.instance._badgesPrefab[typeNum], transform).GetComponent<Card3DBadge>();
            activeBadges[typeNum] = badge;
            badge.transform.ClearLocalTransform();
            // Reordering here only happens for a newly spawned badge; an existing badge keeps its
            // place.
            ReorderBadges();
            badge.OnAdd("");
        }

        // Delayed text is stored without touching the label, leaving it for a later
        // ApplyPendingText, as DamageBadge does after its animation.
        if(delayTextApplication) {
            badge.SetPendingText(text);
        } else {
            badge.SetText(text);
        }

        if (!badge.isShowing) {
            badge.Show();
        }
    }

    public void RemoveBadge(BadgeType type) {
        int typeNum = (int)type;
        Card3DBadge badge = activeBadges[typeNum];
        if(badge != null) {
            badge.OnRemove();
            activeBadges[typeNum] = null;
            ReorderBadges();
        }
    }

    public void RemoveAllBadges() {
        RemoveBadge(BadgeType.DAMAGE);
        RemoveBadge(BadgeType.POISON);
        RemoveBadge(BadgeType.BURN);
        RemoveBadge(BadgeType.BUFF);
        RemoveBadge(BadgeType.DEBUFF);
    }

    public void ShowAllBadges() {
        ToggleBadgesVisibility(true);
    }

    public void HideAllBadges() {
        ToggleBadgesVisibility(false);
    }

    public Card3DBadge GetBadge(BadgeType type) {
        return activeBadges[(int)type];
    }

    public void SetToDamageMode() {
        HideAllBadges();
        // Damage mode hides every badge, then shows only the damage badge, which DamageBadge.Show
        // still skips when its text is zero.
        DamageBadge dmg = (DamageBadge)activeBadges[(int)BadgeType.DAMAGE];
        if(dmg) {
            dmg.Show();
        }

        transform.localPosition = damageCardPos;
        transform.localScale = damageCardSize * Vector3.one;
    }

    public bool BadgeIsActive(BadgeType badgeType) {
        int typeNum = (int)badgeType;
        if (activeBadges[typeNum] != null) {
            return true;
        }
        return false;
    }

    //toggles the visibility of each active badge on this card.
    private void ToggleBadgesVisibility(bool show) {
        // Reordering runs before visibility changes, so positions reflect the isShowing flags from
        // before this call.
        ReorderBadges();
        foreach(Card3DBadge badge in activeBadges) {
            if (badge) {
                if (show) {
                    badge.Show();
                } else {
                    badge.Hide();
                }
            }
        }
    }

    //Orders badges vertically by their heights
    private void ReorderBadges() {
        // Example: two shown badges with heights 1 and 0.5 land at y 0 and -1; hidden badges keep
        // their old position and take no space.
        float currHeight = 0;
        foreach(Card3DBadge badge in activeBadges) {
            if(badge && badge.isShowing) {
                badge.SetPos(currHeight);
                currHeight -= badge.height;
            }
        }
    }

	/// <summary>
	/// Requires an active badge of that type, since GetBadge returns the slot as is.
	/// </summary>
	public Card3DBadge PointAtAndReturnBadge(BadgeType badgeType) {
		Card3DBadge badge = GetBadge(badgeType);
        badge.PointArrowAtElement();
        return badge;

    }

    public void ResetScale()
    {
        // Undoes the damageCardSize scale set by SetToDamageMode; position is left unchanged.
        transform.localScale = Vector3.one;
    }
}
