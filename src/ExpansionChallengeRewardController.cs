/*
 * Shows one reward slot of an expansion challenge tier and routes its clicks back to the owning
 * ExpansionChallengeTierView. Initialize picks a State from the claimed, unlocked and item-id
 * inputs and toggles the matching state holder. It respawns pooled item graphics only when the
 * summed hash codes of the item-set ids change. SpawnItemSetGraphicsLoaderForRewards merges
 * several item sets into one, folding XP, coins and emblems into single totals, and the slot falls
 * back to EMPTY when nothing can be shown. Deinitialize returns the graphics to the pool and
 * resets the stored hash to 0.
 */
using System.Collections.Generic; using SharedLogicUtils.source.DataTypes; using UnityEngine.UI; using RainierClientSDK.source.Submit;
using UnityEngine;

public class ExpansionChallengeRewardController : MonoBehaviour
{
    public Transform itemGraphicsHolder;
    public GameObject collectButton;
    /// <summary>
    /// Indexed by State's int value: element 0 shows for EMPTY, 1 for LOCKED, 2 for UNLOCKED and 3
    /// for CLAIMED.
    /// </summary>
    public GameObject[] stateHolders;
    //VIP Buff
    public GameObject unlockedChallengePassHolder;

    [SerializeField] private Button rewardButton;

    private State currentState;

    private ItemSetGraphicsLoader itemSetGraphics;
    
    /// <summary>
    /// 0 also matches a null or empty id list, so those lists never trigger a spawn.
    /// </summary>
    private long itemSetIdsHashSum = 0;

    private ExpansionChallengeTierView tierController;

    public Button RewardButton => rewardButton;

    public bool collected => currentState == State.CLAIMED;
    public bool collectedOrEmpty => currentState == State.CLAIMED || currentState == State.EMPTY;

    /// <summary>
    /// Holds the combined set from the last respawn and is not reassigned when the ids are
    /// unchanged.
    /// </summary>
    public ItemSet itemSet { get; private set; }

    public void Initialize(ExpansionChallengeTierView tierController, List<string> itemSetIds, bool unlocked, bool collectable, bool claimed, bool hasChallengePass = false)
    {
        this.tierController = tierController;
        
        //Update State
        if (claimed)
        {
            // Precedence runs claimed, then unlocked, then empty, then locked, so an unlocked slot
            // with no ids is still UNLOCKED.
            UpdateState(State.CLAIMED);
        }
        else if(unlocked)
        {
            UpdateState(State.UNLOCKED);
        }
        else if(itemSetIds  == null || itemSetIds.Count == 0 || itemSetIds[0] == "-")
        {
            // A first id of "-" counts as no reward, the same test
            // SpawnItemSetGraphicsLoaderForRewards uses.
            UpdateState(State.EMPTY);
        }
        else
        {
            UpdateState(State.LOCKED);
        }
        
        if (collectButton != null)
        {
            collectButton.SetActive(collectable);
        }
        if (unlockedChallengePassHolder != null)
        {
            unlockedChallengePassHolder.SetActive(hasChallengePass);
        }

        //Determine if we need to spawn new graphics
        long itemSetIdsHashSum = 0;
        if (itemSetIds != null)
        {
            foreach (string itemSetId in itemSetIds)
            {
                // Summing makes the check independent of order: the same ids in another order give
                // the same sum and keep the current graphics.
                itemSetIdsHashSum += itemSetId.GetHashCode();
            }
        }
        
        //itemSetIds Changed, Need To Respawn Item Set Graphics
        if (this.itemSetIdsHashSum != itemSetIdsHashSum)
        {
            this.itemSetIdsHashSum = itemSetIdsHashSum;

            // Old graphics go back to the pool before any new spawn, even when the new state is
            // EMPTY.
            DespawnItemSetGraphics();
            if(currentState != State.EMPTY)
            {
                itemSetGraphics = SpawnItemSetGraphicsLoaderForRewards(itemSetIds, itemGraphicsHolder, out ItemSet combinedItemSet);
                itemSet = combinedItemSet;
                if (itemSetGraphics == null)
                {
                    // With nothing to display, for example when every id is missing from the
                    // database, the slot turns EMPTY and its clicks go to OnClickLocked.
                    UpdateState(State.EMPTY);
                }
            }
        }
    }

    public static ItemSetGraphicsLoader SpawnItemSetGraphicsLoaderForRewards(List<string> itemSetIds, Transform holder, out ItemSet combinedItemSet)
    {
        // The out set is always created, so callers get an empty list even when null is returned.
        combinedItemSet = new ItemSet() { itemSet = new List<ItemData>() };
        if (itemSetIds == null || itemSetIds.Count == 0 || itemSetIds[0] == "-")
        {
            return null;
        }

        //Accumulate the XP and Currency from the item sets
        int xpAmount = 0;
        int currencyAmount = 0;
        int emblemAmount = 0;
        
        //Get all reward item sets and add to existing rewards
        for (int itemSetIndex = 0; itemSetIndex < itemSetIds.Count; itemSetIndex++)
        {
            // Ids missing from ItemSetDatabaseManager are skipped.
            if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(itemSetIds[itemSetIndex], out ItemSet rewardItemSet))
            {
                //Loop Over Reward Items, Apply Them Into The Combined Item Set We Will Show
                foreach (ItemData item in rewardItemSet.itemSet)
                {
                    // Example: two sets each holding XP 50, COINS 10 and one other item give
                    // [item, item, XP 100, COINS 20], with totals appended after the regular
                    // items.
                    switch (item.itemType)
                    {
                        case ItemData.ItemType.XP:
                            //Add XP Amount
                            xpAmount += item.amount;
                            break;
                        case ItemData.ItemType.COINS:
                            //Add COINS Amount
                            currencyAmount += item.amount;
                            break;
                        case ItemData.ItemType.EMBLEM:
                            //Add EMBLEM Amount
                            emblemAmount += item.amount;
                            break;
                        default:
                            //Add Regular Item Into That Item's Category
                            combinedItemSet.itemSet.Add(item);
                            break;
                    }
                }
            }
        }

        //Add Accumulated XP and COIN Items
        if(xpAmount > 0)
        {
            combinedItemSet.itemSet.Add(new ItemData() { itemType = ItemData.ItemType.XP, amount = xpAmount });
        }
        if(currencyAmount > 0)
        {
            combinedItemSet.itemSet.Add(new ItemData() { itemType = ItemData.ItemType.COINS, amount = currencyAmount });
        }
        if(emblemAmount > 0)
        {
            combinedItemSet.itemSet.Add(new ItemData() { itemType = ItemData.ItemType.EMBLEM, amount = emblemAmount });
        }

        if (combinedItemSet.itemSet.Count > 0)
        {
            // May yield null, in which case null is returned without Initialize being called.
            ItemSetGraphicsLoader newItemSetGraphics = MonoSingleton<ItemSetGraphicTemplates>.instance.SpawnItemSetGraphicLoader(combinedItemSet, holder);
            if(newItemSetGraphics != null)
            {
                newItemSetGraphics.Initialize(combinedItemSet);
            }
            return newItemSetGraphics;
        }
        else
        {
            string itemSetIdsString = "";
            for (int itemSetIdIndex = 0; itemSetIdIndex < itemSetIds.Count; itemSetIdIndex++)
            {
                itemSetIdsString += itemSetIds[itemSetIdIndex] + (itemSetIdIndex < itemSetIds.Count - 1 ? ", " : "");
            }
        }
        // Reached when merging left no items to show.
        return null;
    }

    private void DespawnItemSetGraphics()
    {
        if (this.itemSetGraphics != null)
        {
            // Hands the loader's transform back to the template pool instead of destroying it.
            MonoSingleton<ItemSetGraphicTemplates>.instance.DespawnItemSetGraphicLoaderAndReturnToPool(this.itemSetGraphics.transform);
            this.itemSetGraphics = null;
        }
    }

    public void Deinitialize()
    {
        DespawnItemSetGraphics();
        itemSetIdsHashSum = 0;
    }

    public void OnClick(bool paidReward)
    {
        // EMPTY slots report a locked click to the tier view, while every other state, LOCKED and
        // CLAIMED included, goes to OnClickReward with the paid flag.
        if(currentState == State.EMPTY)
        {
            tierController.OnClickLocked();
        }
        else
        {
            tierController.OnClickReward(this, paidReward);
        }
    }
    
    private void UpdateState(State newState)
    {
        for(int i = 0; i < stateHolders.Length; i++)
        {
            // Only the holder whose index equals the state's value is active, and holders past
            // index 3 are always hidden.
            stateHolders[i].SetActive(newState == (State)i);
        }
        
        //if we are in an empty state, no need for item graphics to show
        if (this.itemSetGraphics != null)
        {
            // The graphics stay in place while hidden, so a later UpdateState out of EMPTY shows
            // them again.
            this.itemSetGraphics.gameObject.SetActive(newState != State.EMPTY);
        }
        
        currentState = newState;
    }

    /// <summary>
    /// The values double as stateHolders indexes, so reordering them changes which holder shows.
    /// </summary>
    public enum State : int
    {
        EMPTY = 0,
        LOCKED = 1,
        UNLOCKED = 2,
        CLAIMED = 3
    }
}
