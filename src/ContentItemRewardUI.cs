/*
 * Fills in a reward's title and footer text and passes granted items on to the dusting panel.
 * SetTitle picks both the title and the sound by item type. The three currencies use fixed
 * localisation ids, character cards use their localized name from the card database, and any other
 * type uses its client id as the localisation id.
 */
using CardDatabase.DataAccess;
using SharedLogicUtils.source.DataTypes;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.Events;

public class ContentItemRewardUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private LocText titleTxt;
    [SerializeField] private LocText footerTxt;

    public ContentitemRewardUI_Dusting dustingUI;

    public void Init(GrantedItem grantedItem)
    {
        SetTitle(grantedItem);

        if(dustingUI != null)
        {
            dustingUI.SetDusting(grantedItem.uiData);
        }
    }

    public void SetTitle(GrantedItem grantedItem)
    {
        switch (grantedItem.itemData.itemType)
        {
            case ItemData.ItemType.Credit:
                // The null-conditional skips the whole call, argument included, when there is no
                // audio collection instance.
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.rewardsReceive);
                SetTitle("currency_coins");
                break;
            case ItemData.ItemType.Gem:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.rewardsReceive);
                SetTitle("currency_crystals");
                break;
            case ItemData.ItemType.PatchEX:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.rewardsReceive);
                SetTitle("currency_credits");
                break;
            case ItemData.ItemType.CharacterCard:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.cardWhooshIn);
                // When the card is not in the database the sound still plays, but the title keeps
                // its previous text.
                var card = CardDatabaseManager.instance.TryGetCardFromDatabase(grantedItem.clientId);
                if (card != null)
                {
                    var title = RichTextReplacementHelper.ReplaceEnergyBraces(card.LocalizedCardName);
                    SetTitleDirect(title);
                }
                break;
            default:
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.cardPack);
                SetTitle(grantedItem.clientId);
                break;
        }
    }

    /// <summary>
    /// These setters do nothing when their text reference is unset, so a prefab without a title or
    /// footer needs no special handling.
    /// </summary>
    public void SetTitle(string titleLocId)
    {
        if (titleTxt != null)
        {
            titleTxt.SetTextByID(titleLocId);
        }
    }

    public void SetTitleDirect(string titleLabel)
    {
        if (titleTxt != null)
        {
            titleTxt.SetTextDirect(titleLabel);
        }
    }

    public void SetFooter(string footerLocID, params object[] args)
    {
        if (footerTxt != null)
        {
            footerTxt.SetTextByIDFormat(footerLocID, args);
        }
    }

}
