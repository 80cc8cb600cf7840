/*
 * Fills the bar under a card that shows its weakness types, resistance types and retreat option.
 * SetupStrengthWeakDisplay hides the bar for trainers and otherwise lays out one icon for each
 * type. It clones extra icons when the inspector arrays are too short and makes unused icons
 * transparent. SetupRetreatEntry decides from CantRetreatMode and the match state whether the
 * retreat option is hidden or usable, then configures it. PointArrowAtElement maps an integer code
 * to a weakness, resistance or retreat target for FTUEMatchManager's arrow.
 */
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class WeakResistRetreatBar : MonoBehaviour
{
    /// <summary>
    /// HIDE_BUTTON also hides retreat for cards that hide retreat or are not owned by an
    /// ActiveController; DISABLE_INTERACTION hides it only for trainers and otherwise shows it,
    /// possibly non-interactable.
    /// </summary>
    public enum CantRetreatMode
    {
        HIDE_BUTTON,
        DISABLE_INTERACTION
    }

    [SerializeField]
    private CantRetreatMode cantRetreatMode;

    [SerializeField]
    private Transform weaknessRegion;
    /// <summary>
    /// Grows at runtime when a card has more weakness types than icons; it needs at least one icon
    /// to clone.
    /// </summary>
    [SerializeField]
    private RawImage[] weaknessIcons;
    [SerializeField]
    private LocText weaknessAmt;

    [SerializeField]
    private Transform resistRegion;
    [SerializeField]
    private RawImage[] resistIcons;
    [SerializeField]
    private LocText resistAmt;

    [SerializeField]
    private Transform retreatRegion;
    [SerializeField]
    private RetreatOption retreatOption;
    
    public RetreatOption RetreatButton
    {
        get
        {
            return retreatOption;
        }
    }


    public void SetupStrengthWeakDisplay(Card3D card)
    {
        // The whole bar is hidden for trainer cards, and nothing else is updated.
        gameObject.SetActive(!card.isTrainer);
        if(card.isTrainer) 
        {
            return;
        }

        var resistanceTypes = card.cardInfo.resistanceTyping;
        var weaknessTypes = card.cardInfo.weaknessTyping;
        if(weaknessTypes.Count == 0)
        {
            foreach(var icon in weaknessIcons)
            {
                icon.color = Color.clear;
                weaknessAmt.SetTextDirect("");
            }
        }
        else
        {
            // Missing icons are cloned from the first icon under weaknessRegion: with 1 icon and 2
            // types, index 1 becomes a new clone; the array never shrinks.
            if(weaknessIcons.Length < weaknessTypes.Count)
            {
                var grownIcons = new RawImage[weaknessTypes.Count];
                int i = 0;
                for(; i < weaknessIcons.Length; i++)
                {
                    grownIcons[i] = weaknessIcons[i];
                }
                for(; i < weaknessTypes.Count; i++)
                {
                    grownIcons[i] = Instantiate(weaknessIcons[0], weaknessRegion);
                }

                weaknessIcons = grownIcons;
            }

            var iconIndex = 0;
            foreach(var weaknessType in weaknessTypes)
            {
                weaknessIcons[iconIndex].color = Color.white;
                weaknessIcons[iconIndex].texture = ManagerSingleton<ResourceManager>.instance.GetEnergyIconLowRes(weaknessType);

                iconIndex++;
            }
            // Icons beyond the type count stay in place but become transparent.
            for(; iconIndex < weaknessIcons.Length; iconIndex++)
            {
                weaknessIcons[iconIndex].color = Color.clear;
            }

            // For example, a weaknessAmount of 2 shows "x2".
            weaknessAmt.SetTextDirect($"x{card.cardInfo.weaknessAmount}");
        }

        if(resistanceTypes.Count == 0)
        {
            foreach(var icon in resistIcons)
            {
                icon.color = Color.clear;
            }
            resistAmt.SetTextDirect("");
        }
        else
        {
            // Grows the array the same way as for weakness, cloning the first resistance icon
            // under resistRegion.
            if(resistIcons.Length < resistanceTypes.Count)
            {
                var grownIcons = new RawImage[resistanceTypes.Count];
                int i = 0;
                for(; i < resistIcons.Length; i++)
                {
                    grownIcons[i] = resistIcons[i];
                }
                for(; i < resistanceTypes.Count; i++)
                {
                    grownIcons[i] = Instantiate(resistIcons[0], resistRegion);
                }

                resistIcons = grownIcons;
            }

            {
                var iconIndex = 0;
                foreach(var resistanceType in resistanceTypes)
                {
                    resistIcons[iconIndex].color = Color.white;
                    resistIcons[iconIndex].texture = ManagerSingleton<ResourceManager>.instance.GetEnergyIconLowRes(resistanceType);
                    iconIndex++;
                }
                for(; iconIndex < resistIcons.Length; iconIndex++)
                {
                    resistIcons[iconIndex].color = Color.clear;
                }

                // For example, a resistanceAmount of 30 shows "-30".
                resistAmt.SetTextDirect($"-{card.cardInfo.resistanceAmount}");
            }
        }

    }

    public RawImage GetFirstWeaknessIcon()
    {
        // Needs at least one weakness icon in the array.
        return weaknessIcons[0];
    }

    public RawImage GetFirstResistanceIcon()
    {
        return resistIcons[0];
    }

    public void ToggleWeaknessRegion(bool showWeaknessInfo)
    {
        weaknessRegion.gameObject.SetActive(showWeaknessInfo);
    }

    public void ToggleResistanceRegion(bool showResistanceInfo)
    {
        resistRegion.gameObject.SetActive(showResistanceInfo);
    }

    public void SetupRetreatEntry(Card3D card, System.Action<Card3D, MatchLogic.MatchAction> retreatClicked, AttackEntryAssetRegistry attackAssets)
    {
        if(!retreatOption)
        {
            return;
        }

        var hideRetreatButton = ShouldHideRetreatBar(card);

        if(!hideRetreatButton)
        {
            // Retreat is usable only when the match allows it, it is this player's turn, the
            // card's owner is an ActiveController and retreatFocused is above -2.
            var shouldEnableButton = NetworkMatchController.currentMatchInfo.canRetreat && MonoSingleton<MatchManager>.instance.IsMyTurn;

            var useRetreat = card.owner is ActiveController && shouldEnableButton && card.retreatFocused > -2;
            // No parent container is passed; the visual asset depends on usability and card
            // typing, and the option is set to use the action directly.
            retreatOption.Setup(null, new RetreatOption.RetreatOptionSetupData(card, useRetreat, retreatClicked, attackAssets.GetAssetForRetreatEntry(useRetreat, card.cardInfo.cardTyping), true));
        }

        retreatOption.gameObject.SetActive(!hideRetreatButton);

        // Focus is set for retreatFocused 0 whether or not the button was hidden above.
        if(card.retreatFocused == 0)
        {
            FTUEMatchManager.Instance.SetFocusPos(retreatOption.ButtonTransform);
        }
    }

    private bool ShouldHideRetreatBar(Card3D card)
    {
        // Trainers are always hidden; in HIDE_BUTTON mode, so are cards that hide retreat or are
        // not owned by an ActiveController.
        return card.cardInfo.isTrainer ||
            (cantRetreatMode == CantRetreatMode.HIDE_BUTTON && (card.cardInfo.hideRetreat || !(card.owner is ActiveController)));
    }

    public void PointArrowAtElement(int element)
    {
        // -1 returns without moving the arrow; 0 targets weakness, 1 resistance and 2 the retreat
        // region, and any other value passes a null target on.
        if(element == -1)
        {
            return;
        }

        Transform focusTarget = null;
        switch(element)
        {
            case 0:
                // Uses the first icon rather than the region when the array has any icons.
                focusTarget = weaknessRegion;
                if(weaknessIcons.Length > 0) 
                {
                    focusTarget = weaknessIcons[0].transform;
                }
                break;
            case 1:
                focusTarget = resistRegion;
                if(resistIcons.Length > 0)
                {
                    focusTarget = resistIcons[0].transform;
                }
                break;
            case 2:
                focusTarget = retreatRegion;
                break;
        }

        PointArrowAtElement(focusTarget);
    }
    private void PointArrowAtElement(Transform focusTarget)
    {
        FTUEMatchManager.Instance.SetArrowPosOnUI(focusTarget);
    }
}
