/*
 * Base button for one card action in a modal drawer. Setup applies visuals from
 * CardActionOptionSetupData, stores the card and click callback, and sets interactability from the
 * data's CanUse combined with an optional canInteract gate. OnClick unfocuses the card and then
 * invokes the stored callback with the card and cardAction. Subclasses use the helpers to format
 * action names with inline sprite tags, to choose between plain and outlined name text, and to
 * point FTUEMatchManager's arrow at an element they have chosen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using LANNOLIX.Localization;

using static AttackEntryAssetRegistry;

public class CardActionOption : ModalDrawerOption, IServerActionSender
{
    [SerializeField]
    protected Button btnMain;
    [SerializeField]
    protected Image dmgBG;

    [SerializeField]
    protected Image headerBG;
    [SerializeField]
    protected LocText actionNameTxt;
    [SerializeField]
    protected LocText actionDescriptionTxt;
    [SerializeField]
    private Image descriptionSeparator;

    [SerializeField]
    protected ModelUiRenderer energyFilledFX_NoText;
    [SerializeField]
    protected ModelUiRenderer energyFilledFX_Text;
    [SerializeField]
    protected ModelUiRenderer extraEnergyFilledFX_NoText;
    [SerializeField]
    protected ModelUiRenderer extraEnergyFilledFX_Text;

    [SerializeField]
    protected RectTransform titleBarRect;
    [SerializeField]
    protected LayoutElement layoutElement;

    [Header("VStar Items")]
    [SerializeField]
    protected float titleBarHeight_D = 1f;
    [SerializeField]
    protected float titleBarHeight_V = 1.25f;
    [SerializeField]
    protected float descriptionTextYPadding = .15f;
    [SerializeField]
    protected RectTransform optionInfo;
    [SerializeField]
    protected RectTransform optionInfoRT_D;
    [SerializeField]
    protected RectTransform optionInfoRT_V;

    [SerializeField]
    protected LocText actionNameTxt_Outlined;
    
    [SerializeField]
    protected CanvasGroup vPowerBar;
    [SerializeField]
    protected Image vPowerBar_Left;
    [SerializeField]
    protected Image vPowerBar_Right;
    [SerializeField]
    protected Image vPowerBar_Center;
    
    [SerializeField]
    protected Sprite vPowerSprite_End_Enabled;
    [SerializeField]
    protected Sprite vPowerSprite_Center_Enabled;
    [SerializeField]
    protected Sprite vPowerSprite_End_Disabled;
    [SerializeField]
    protected Sprite vPowerSprite_Center_Disabled;

    protected Card3D card;
    protected MatchLogic.MatchAction cardAction;
    /// <summary>
    /// Callback taken from the setup data; OnClick calls it with the stored card and action.
    /// </summary>
    protected Action<Card3D, MatchLogic.MatchAction> onClick;

    /// <summary>
    /// Extra gate for SetInteractable; by default it always allows interaction.
    /// </summary>
    protected Func<bool> canInteract = () => { return true; };

    /// <summary>
    /// Target for PointArrowAtElement; subclasses assign it before pointing the arrow.
    /// </summary>
    protected Transform elementToPointAt;

    public Transform ButtonTransform
    {
        get
        {
            return btnMain.transform;
        }
    }

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        base.Setup(parentDrawer, setupData);

        // Only setup data of this type applies visuals and state; other data leaves card, onClick
        // and interactability unchanged.
        if(setupData is CardActionOptionSetupData attackOptionData)
        {
            // Each visual reference is optional and skipped when unassigned.
            if(descriptionSeparator)
            {
                descriptionSeparator.SetAlpha(attackOptionData.HasDescText ? 1 : 0);
            }

            if(headerBG)
            {
                headerBG.sprite = attackOptionData.VisualData.attackBarImage;
            }
            
            if(actionNameTxt)
            {
                actionNameTxt.GetGraphic().color = attackOptionData.VisualData.attackTextColor;
            }
            if(actionNameTxt_Outlined)
            {
                actionNameTxt_Outlined.GetGraphic().color = attackOptionData.VisualData.attackTextColor;
            }
            if(dmgBG)
            {
                dmgBG.sprite = attackOptionData.VisualData.damageBG;
            }

            card = attackOptionData.Card;
            onClick = attackOptionData.OnClick;
            // Runs last, so canInteract and CanUse together decide whether the button is
            // interactable.
            SetInteractable(attackOptionData.CanUse);
        }
    }

    /// <summary>
    /// Read-only setup values shared by action options; subclasses such as RetreatOptionSetupData
    /// supply the drawer entry type.
    /// </summary>
    public abstract class CardActionOptionSetupData : ModalOptionSetupData
    {
        protected CardActionOptionSetupData(
            Card3D card, 
            bool canUse, 
            Action<Card3D, MatchLogic.MatchAction> onClick, 
            ActionEntryInfo visualData, 
            bool hasDescText,
            bool directlyUseAction)
        {
            Card = card;
            CanUse = canUse;
            OnClick = onClick;
            VisualData = visualData;
            HasDescText = hasDescText;
            DirectlyUseAction = directlyUseAction;
        }

        public Card3D Card { get; private set; }
        public Action<Card3D, MatchLogic.MatchAction> OnClick { get; private set; }
        public ActionEntryInfo VisualData { get; private set; }
        public bool CanUse { get; private set; }
        public bool HasDescText { get; private set; }
        public bool DirectlyUseAction { get; private set; }
    }

    public virtual void OnClick()
    {
        // The card is unfocused before the callback runs; card must already be set by Setup.
        UnfocusCard();
        
        if(onClick != null)
        {
            onClick(card, cardAction);
        }
    }

    private void UnfocusCard()
    {
        if (card.cardFocused)
        {
            FTUEMatchManager.Instance.SetPauseClose(false, false);
            card.UnfocusCard();
        }
    }

    public void SetCanInteract(Func<bool> canInteractDelegate)
    {
        // Takes effect only at the next SetInteractable call; the button's current state is not
        // recomputed here.
        canInteract = canInteractDelegate;
    }

    public void SetInteractable(bool isActive)
    {
        if (btnMain != null)
        {
            // Both the delegate and the caller's flag must be true; for example, CanUse true with
            // a delegate returning false leaves the button non-interactable.
            btnMain.interactable = canInteract() && isActive;
        }
    }

    public string GetRichTextAttackName(string attackName)
    {
        if(string.IsNullOrEmpty(attackName))
        {
            return attackName;
        }
        string s = attackName;

        // A hyphenated suffix becomes a space plus the sprite tag, so "Blast-GX" becomes "Blast
        // <size=0.4><sprite=12 tint=1></size>"; without the hyphen, every bare "GX" is replaced
        // with no space added.
        if(s.Contains("-GX"))
        {
            s = attackName.Replace("-GX", " <size=0.4><sprite=12 tint=1></size>");
        }
        else 
        {
            s = attackName.Replace("GX", "<size=0.4><sprite=12 tint=1></size>");
        }
        
        // Each "{*}" marker becomes an inline sprite 11 tag.
        if(s.Contains("{*}"))
        {
            s = s.Replace("{*}", "<sprite=11 tint=1>");
        }

        return s;
    }

    protected void SetActionNameText(string actionName, bool showOutlined)
    {
        // Exactly one of the two text components shows the name, and the other gets empty text and
        // zero alpha; unlike in Setup, both references must be assigned here.
        actionNameTxt.SetTextDirect(showOutlined ? "" : actionName);
        actionNameTxt.GetGraphic().SetAlpha(showOutlined ? 0 : 1);

        actionNameTxt_Outlined.SetTextDirect(showOutlined ? actionName : "");
        actionNameTxt_Outlined.GetGraphic().SetAlpha(showOutlined ? 1 : 0);
    }

    protected void PointArrowAtElement()
    {
        // Passes elementToPointAt as a subclass left it, which may still be null.
        FTUEMatchManager.Instance.SetArrowPos(elementToPointAt);
    }
}
