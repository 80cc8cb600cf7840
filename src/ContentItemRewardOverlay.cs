/*
 * Fills a reward overlay with one summary slot per granted item and then shows it. Activate sets
 * the title, button and count texts and destroys the slots left from the previous call. It then
 * sends each item either to CreateDeckItem, which adds a slot for the deck and for each
 * non-default item it contains, or straight to CreateItem. CreateItem instantiates the slot under
 * rewardHolder, records it for the next cleanup, and collects card data into a list shared by all
 * slots of the current call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;
using SharedLogicUtils.source.DataTypes;

public class ContentItemRewardOverlay : OverlayScreenGroup
{
    public ProductItemSummarySlot rewardTemplate;
    public ProductItemSummarySlot deckRewardTemplate;
    public LocText titleTxt;
    public LocText buttonTxt;
    public LocText contentCountTxt;
    public Transform rewardHolder;
    public GameObject closeButtonOverlay;

    /// <summary>
    /// Slots created by the current Activate; they are destroyed and the list cleared at the start
    /// of the next one.
    /// </summary>
    private List<ProductItemSummarySlot> rewardControllers = new List<ProductItemSummarySlot>();
    /// <summary>
    /// Gets one entry per card item created; the same list object is handed to every slot, so a
    /// slot created earlier sees cards appended after it.
    /// </summary>
    private List<ArchetypeDBCards> cardDataList = new List<ArchetypeDBCards>();

    protected override void Awake()
    {
        base.Awake();

        // Removes whatever children rewardHolder has before the first Activate, so it ends up
        // holding only slots created at runtime.
        foreach (Transform child in rewardHolder)
        {
            Destroy(child.gameObject);
        }
    }

    public void Activate(ItemData[] rewardsData, RewardOverlaysController.RewardOptions options, bool showCloseButton = true)
    {
        if (titleTxt != null)
        {
            // A null or empty title id hides the title object instead of showing blank text.
            titleTxt.gameObject.SetActive(!string.IsNullOrEmpty(options.titleText));
            titleTxt.SetTextByID(options.titleText);
        }
        if (buttonTxt != null) buttonTxt.SetTextByID(options.buttonText);
        // Counts the entries passed in, so a deck counts as one even though it may produce several
        // slots.
        if (contentCountTxt != null) contentCountTxt.SetTextByIDFormat(contentCountTxt.startResourceId, rewardsData.Length);

        foreach (var reward in rewardControllers)
        {
            Destroy(reward.gameObject);
        }
        rewardControllers.Clear();
        cardDataList.Clear();
        foreach (ItemData data in rewardsData)
        {
            if (data.itemType == ItemData.ItemType.Deck)
            {
                CreateDeckItem(data);
            }
            else
            {
                CreateItem(data, rewardTemplate);
            }
        }

        if (closeButtonOverlay != null) closeButtonOverlay.SetActive(showCloseButton);
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetTopController(showCloseButton);

        Activate();
    }

    private void CreateDeckItem(ItemData itemData)
    {
        var deckData = DeckThumbnailGraphicsLoader.GetDeckItemData(itemData.clientId);

        if (deckData == null)
        {
            Debug.LogError("Unable to create  deck product item: " + itemData.clientId);
            return;
        }

        // The first entry of the deck's item list stands for the deck itself; its amount is
        // replaced by the recipe's total card count, e.g. copies of 3, 2 and 1 give 6.
        ItemData deckItemData = deckData.itemList[0];
        var amount = 0;
        foreach (var card in deckData.deckRecipe.cards)
        {
            amount += card.Value;
        }
        deckItemData.amount = amount;
        CreateItem(deckItemData, deckRewardTemplate).SetDeckData(deckData.deckRecipe);

        // Starts at 1 to skip the deck entry; each remaining entry gets its own slot unless
        // IsDefaultItem reports it as a default item.
        for (int i = 1; i < deckData.itemList.Count; i++)
        {
            if (!ContentItemGrantingServerUtils.IsDefaultItem(deckData.itemList[i].clientId))
                CreateItem(deckData.itemList[i], rewardTemplate);
        }
    }

    private ProductItemSummarySlot CreateItem(
        ItemData itemData,
        ProductItemSummarySlot template)
    {
        ProductItemSummarySlot rewardController = Instantiate(template, rewardHolder);
        rewardController.Initialize(itemData, cardDataList);
        rewardControllers.Add(rewardController);

        // Only card items add to cardDataList; the card is looked up by clientId in the card
        // database.
        if (itemData.itemType == ItemData.ItemType.Card)
        {
            var rewardCard = new ArchetypeDBCards(
                ManagerSingleton<CardDatabaseManager>.instance.TryGetCardFromDatabase(itemData.clientId),
                null
            );
            cardDataList.Add(rewardCard);
        }

        return rewardController;
    }
}
