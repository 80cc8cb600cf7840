/*
 * Runs the challenge pass purchase overlay, which has a main page, a pass page, a pass-plus page
 * and an info panel; ShowMainScreen and the click handlers decide which of these are visible.
 * Setup writes the prices into both the main-page and sub-page labels and sets whether the plus
 * button can be pressed. OnActivate reads the end date and challenge data from the expansion
 * screen's builder. It spawns one pooled item-set graphics loader for the first tier's paid
 * rewards, and refills the bullet lists from totals summed over every tier's paid rewards. The
 * click handlers move that one loader between pages, and it goes back to the pool on Deactivate or
 * before a new one is spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RainierCompendium.Source.AssetBundles;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using LANNOLIX.Coroutines;
using LANNOLIX.GameSettings;
using LANNOLIX.Localization;
using _Rainier.Scripts.Decorators;
using UnityEngine;
using UnityEngine.UI;

public class ChallengePassOverlay : OverlayScreenGroup
{
    [Header("External References")] 
    
    [RequiredDecorator("Reference to the main Battle Pass menu.")]
    public HUBExpansionChallengeScreenController? expansionScreen;
    
    [Header("References")]
    
    public GameObject? mainScreenHolder;
    /// <summary>
    /// Either this page or the plus page is shown over a hidden main page; ShowMainScreen hides
    /// both of them again.
    /// </summary>
    public GameObject? passScreenHolder;
    public GameObject? passPlusScreenHolder;
    public GameObject? infoHolder;
    public TimeLeftDisplay? timer;
    public LocText? regularPriceText;
    public LocText? regularPriceSubPageText;
    public LocText? premiumPriceText;
    public LocText? premiumPriceSubPageText;
    /// <summary>
    /// Parents for the shared reward graphics loader. OnActivate spawns it under the pass holder,
    /// and OnClickPassPlus moves it to the plus holder.
    /// </summary>
    public Transform? passItemGraphicsHolder;
    public Transform? passPlusItemGraphicsHolder;
    public Button? passPlusButton;
    
    [SerializeField] 
    private List<BulletPointComponents>? purchasePassBullets;
    [SerializeField] 
    private List<BulletPointComponents>? purchasePassPlusBullets;
    
    // bullet points
    private readonly string MASTER_PACK_BOOSTER_INDICATOR = "master";
    /// <summary>
    /// Gives the localisation format id for each of the eight reward types. A type without an entry
    /// is skipped and takes no bullet slot.
    /// </summary>
    private readonly Dictionary<BulletPointValueTypes, string> BulletPointLocIds =
        new Dictionary<BulletPointValueTypes, string>
        {
            {BulletPointValueTypes.Boosters, "ec_pass_reward_30_boosters"},
            {BulletPointValueTypes.TC, "ec_pass_reward_credits"},
            {BulletPointValueTypes.MasterPacks, "ec_pass_reward_masterpacks"},
            {BulletPointValueTypes.AvatarItems, "ec_pass_rewards_avataritems"},
            {BulletPointValueTypes.SC, "ec_pass_reward_coins"},
            {BulletPointValueTypes.HC, "ec_pass_reward_crystals"},
            {BulletPointValueTypes.DeckItems, "ec_pass_rewards_deckitems"},
            {BulletPointValueTypes.Deck, "ec_pass_reward_deck"},
        };

    /// <summary>
    /// The one pooled loader this overlay holds at a time, or null. DespawnItemSetGraphics returns
    /// it to the pool and clears this field.
    /// </summary>
    private ItemSetGraphicsLoader? itemSetGraphics;
    /// <summary>
    /// The serverId of the challenge whose bullet texts were last filled. Bullets are rebuilt only
    /// when a different challenge is shown, and they keep their text across reopenings of the same
    /// challenge.
    /// </summary>
    private string? lastExpansionChallengeShown;
    
    /// <summary>
    /// The same price goes into the main-page label and the sub-page label, formatted with the
    /// "global_hc_num" id. If canPurchasePlus is false, the plus button is shown but cannot be
    /// pressed.
    /// </summary>
    public void Setup(int regularPrice, int plusPrice, bool canPurchasePlus)
    {
        regularPriceText?.SetTextByIDFormat("global_hc_num", regularPrice);
        premiumPriceText?.SetTextByIDFormat("global_hc_num", plusPrice);
        
        regularPriceSubPageText?.SetTextByIDFormat("global_hc_num", regularPrice);
        premiumPriceSubPageText?.SetTextByIDFormat("global_hc_num", plusPrice);

        if (passPlusButton)
        {
            passPlusButton.interactable = canPurchasePlus;
        }
    }

    protected override void Start()
    {
        // Deactivating at Start means the overlay begins hidden until something activates it.
        Deactivate();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // The main page is reset before any data check, so even a reopening that returns early
        // opens on the main page.
        ShowMainScreen();

        if (!expansionScreen || !expansionScreen!.builder)
        {
            return;
        }
        
        // The countdown is set before the challenge-data check, so it runs even when no challenge
        // data is loaded yet.
        timer!.SetEndTime(expansionScreen!.builder!.endDate);

        if (expansionScreen?.builder?.LoadedChallengeData == null)
        {
            return;
        }
        
        // The loader from an earlier activation goes back to the pool before a new one is spawned,
        // so only one stays alive.
        DespawnItemSetGraphics();

        var tiers = expansionScreen!.builder!.LoadedChallengeData.expansionTiers;
        if (tiers != null)
        {
            if (tiers.Count > 0)
            {
                // Only the first tier's paid rewards get graphics. The bullet totals below use
                // every tier.
                var rewards = tiers[0].paidTierRewardIds;

                // No graphics are spawned when the first id is the literal "-", and the same holds
                // for an empty or null list.
                if (rewards != null &&
                    rewards.Count > 0 &&
                    rewards[0] != "-")
                {
                    itemSetGraphics = ExpansionChallengeRewardController.SpawnItemSetGraphicsLoaderForRewards(rewards,
                        passItemGraphicsHolder, out var _);
                }
            }

            // This check sits inside the null-tier guard, but the serverId below is recorded even
            // when tiers is null.
            if (lastExpansionChallengeShown != expansionScreen!.builder!.LoadedChallengeData.serverId)
            {
                PopulateBulletPointRewardValues(tiers);
            }
        }

        lastExpansionChallengeShown = expansionScreen!.builder!.LoadedChallengeData.serverId;
    }
    
    public override void Deactivate()
    {
        // The loader is returned to the pool before the base deactivation runs, so no graphics
        // stay parented under a hidden overlay.
        DespawnItemSetGraphics();
        base.Deactivate();
    }

    /// <summary>
    /// The integer value of each member indexes rewardsPerType, and the member order sets the order
    /// in which non-zero rewards take bullet slots.
    /// </summary>
    private enum BulletPointValueTypes
    {
        Boosters,
        TC,
        Deck,
        HC,
        MasterPacks,
        SC,
        DeckItems,
        AvatarItems,
    }

    [Serializable]
    private class BulletPointComponents
    {
        public GameObject? mainGameObject;
        public LocText? locText;
    }
    
    
    /// <summary>
    /// Sums the amounts of each reward type over all paid tier rewards, rounds the avatar total up
    /// to half, and then writes the non-zero totals into the bullet slots in enum order on both
    /// lists.
    /// </summary>
    private void PopulateBulletPointRewardValues(List<ExpansionTier> tiers)
    {
        // The array and the slot loop must cover both the eight enum values and the longer bullet
        // list. Indices past the enum are never added to, so they stay zero.
        int biggestCount = Mathf.Max(Enum.GetNames(typeof(BulletPointValueTypes)).Length, purchasePassBullets!.Count, purchasePassPlusBullets!.Count);

        int [] rewardsPerType = new int[biggestCount];

        foreach (var tier in tiers)
        {
            var rewards = tier.paidTierRewardIds;

            foreach (var itemSetId in rewards)
            {
                // get all rewards with 'itemSetId'
                if (ItemSetDatabaseManager.instance.ItemSets.TryGetValue(itemSetId, out var itemSet))
                {
                    // sort them into the correct type
                    foreach (ItemData reward in itemSet.itemSet)
                    {
                        // Item types not listed below have no case and are left out of every
                        // total.
                        switch (reward.itemType)
                        {
                            case ItemData.ItemType.StandardCurrency:
                                rewardsPerType[(int)BulletPointValueTypes.SC] += reward.amount;
                                break;
                            
                            case ItemData.ItemType.HardCurrency:
                                rewardsPerType[(int)BulletPointValueTypes.HC] += reward.amount;
                                break;
                                    
                            case ItemData.ItemType.REportCredits:
                                rewardsPerType[(int)BulletPointValueTypes.TC] += reward.amount;
                                break;
                                    
                            case ItemData.ItemType.Pack:
                                // Contains matches case-sensitively, so "Master" in a clientId
                                // would be counted as a booster.
                                if (reward.clientId.Contains(MASTER_PACK_BOOSTER_INDICATOR))
                                {
                                    rewardsPerType[(int)BulletPointValueTypes.MasterPacks] += reward.amount;
                                }
                                else
                                {
                                    rewardsPerType[(int)BulletPointValueTypes.Boosters] += reward.amount;
                                }
                                break;
                            
                            case ItemData.ItemType.CardSleeve:
                            case ItemData.ItemType.Playmat:
                            case ItemData.ItemType.DeckBox:
                                rewardsPerType[(int)BulletPointValueTypes.DeckItems] += reward.amount;
                                break;
                            
                            case ItemData.ItemType.Deck:
                                rewardsPerType[(int)BulletPointValueTypes.Deck] += reward.amount;
                                break;
                                    
                            case ItemData.ItemType.Avatar:
                                rewardsPerType[(int)BulletPointValueTypes.AvatarItems] += reward.amount;
                                break;
                        }
                    }
                }
            }
        }
        
        // divide by two because we get rank-up vouchers and shards of this type, and don't want to double count them for display purposes
        rewardsPerType[(int)BulletPointValueTypes.AvatarItems] = (rewardsPerType[(int)BulletPointValueTypes.AvatarItems] + 1) / 2;
        
        // we also need to skip the first few rewards if they are empty for the first rank
        int bulletPointIndex = 0;
        // i walks through reward types and bulletPointIndex walks through slots. The avatar
        // halving above rounds up, so 5 becomes 3 and 1 becomes 1.
        int i = 0;

        // Example: Boosters=30, SC=500, everything else 0. Slot 0 gets Boosters 30 (index 0), slot
        // 1 gets SC 500 (index 5), and slots 2 onward are hidden.
        while (bulletPointIndex < biggestCount)
        {
            // Zero totals are skipped so they use no slot. Once i reaches the end, every remaining
            // slot goes to the hiding branch.
            while (i < rewardsPerType.Length && rewardsPerType[i] == 0)
            {
                i++;
            }

            if (i < rewardsPerType.Length)
            {
                BulletPointValueTypes valueType = (BulletPointValueTypes)i;

                // This skips the type without advancing bulletPointIndex, so the same slot is
                // offered to the next non-zero type.
                if (!BulletPointLocIds.ContainsKey(valueType))
                {
                    i++;
                    continue;
                }
            
                string locId = BulletPointLocIds[valueType];

                // The two lists can have different lengths. A slot index beyond either list is
                // simply ignored for that list.
                if (bulletPointIndex < purchasePassBullets!.Count)
                {
                    if (purchasePassBullets![bulletPointIndex] != null)
                    {
                        if (purchasePassBullets[bulletPointIndex].locText)
                        {
                            purchasePassBullets[bulletPointIndex].locText!.SetTextByIDFormat(locId, rewardsPerType[i]);
                        }

                        if (purchasePassBullets[bulletPointIndex].mainGameObject)
                        {
                            purchasePassBullets[bulletPointIndex].mainGameObject!.SetActive(true);
                        }
                    }
                }
            
                if (bulletPointIndex < purchasePassPlusBullets!.Count)
                {
                    if (purchasePassPlusBullets![bulletPointIndex] != null)
                    {
                        if (purchasePassPlusBullets[bulletPointIndex].locText)
                        {
                            purchasePassPlusBullets[bulletPointIndex].locText!.SetTextByIDFormat(locId, rewardsPerType[i]);
                        }

                        if (purchasePassPlusBullets[bulletPointIndex].mainGameObject)
                        {
                            purchasePassPlusBullets[bulletPointIndex].mainGameObject!.SetActive(true);
                        }
                    }
                }
            
                // Moves past the type that was just shown, so the next outer pass looks for the
                // next non-zero one.
                i++;
                
            }
            else
            {
                // turn off 
                
                if (bulletPointIndex < purchasePassBullets!.Count)
                {
                    if (purchasePassBullets![bulletPointIndex] != null)
                    {
                        if (purchasePassBullets[bulletPointIndex].mainGameObject)
                        {
                            // Only the GameObject is hidden; its text keeps whatever value it had
                            // before.
                            purchasePassBullets[bulletPointIndex].mainGameObject!.SetActive(false);
                        }
                    }
                }
            
                if (bulletPointIndex < purchasePassPlusBullets!.Count)
                {
                    if (purchasePassPlusBullets![bulletPointIndex] != null)
                    {
                        if (purchasePassPlusBullets[bulletPointIndex].mainGameObject)
                        {
                            purchasePassPlusBullets[bulletPointIndex].mainGameObject!.SetActive(false);
                        }
                    }
                }
            }

            bulletPointIndex++;
        }
    }



    /// <summary>
    /// Hands the loader's transform back to the ItemSetGraphicTemplates pool and clears the field.
    /// Calling it again with no loader does nothing.
    /// </summary>
    private void DespawnItemSetGraphics()
    {
        if (itemSetGraphics != null)
        {
            MonoSingleton<ItemSetGraphicTemplates>.instance.DespawnItemSetGraphicLoaderAndReturnToPool(itemSetGraphics!.transform);
            itemSetGraphics = null;
        }
    }

    /// <summary>
    /// From the main page, back closes the overlay; from any other page, it returns to the main
    /// page.
    /// </summary>
    public void OnClickBack()
    {
        if (mainScreenHolder!.activeSelf)
        {
            Deactivate();
        }
        else
        {
            ShowMainScreen();
        }
    }

    /// <summary>
    /// Hides the info panel along with both sub-pages, so returning to main also closes info.
    /// </summary>
    public void ShowMainScreen()
    {
        mainScreenHolder!.SetActive(true);
        passScreenHolder!.SetActive(false);
        passPlusScreenHolder!.SetActive(false);
        infoHolder!.SetActive(false);
    }

    public void OnClickPass()
    {
        mainScreenHolder!.SetActive(false);
        passScreenHolder!.SetActive(true);

        // Passing false keeps the loader's local position and scale, so it takes on the new
        // holder's layout instead of keeping its world placement.
        itemSetGraphics?.transform.SetParent(passItemGraphicsHolder, false);
    }

    public void OnClickPassPlus()
    {
        mainScreenHolder!.SetActive(false);
        passPlusScreenHolder!.SetActive(true);

        itemSetGraphics?.transform.SetParent(passPlusItemGraphicsHolder,false);
    }

    public void OnClickInfo()
    {
        // Only shows the info panel on top; whatever page was visible stays active beneath it.
        infoHolder!.SetActive(true);
    }

    public void OnClickPurchasePass(bool plus)
    {
        // Runs on this component, so the coroutine stops if this object is deactivated before the
        // purchase finishes.
        StartCoroutine(PurchasePasse(plus));
    }

    private IEnumerator PurchasePasse(bool plus)
    {
        // Waits for the expansion screen's purchase routine and then closes the overlay without
        // looking at its result.
        yield return expansionScreen!.PurchaseExpansionPass(plus);
        Deactivate();
    }
}
