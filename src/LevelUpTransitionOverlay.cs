/*
 * Plays the level-up or prestige-up popup, flies a copy of its hex onto the social level hex, then
 * claims level rewards and runs the reward screens. SetupForNewLevel stores the level, prestige,
 * reward packet and completion callback, prepares the popup hex and message, and activates.
 * OnActivate marks the main menu busy and starts one of two sequences. Both sequences clone
 * hexObjToClone through hexMotionController. When the motion starts the overlay hides; when it
 * ends the social hex updates, the clone is destroyed and rewards are claimed after
 * levelRewardsDelay. Closing the rewards overlay starts item granting, then the currency effect,
 * then the stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Rainier._Core.Scripts.Utils;
using UnityEngine;
using UnityEngine.Events;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.DataTypes.Prestige;
using LANNOLIX.Localization;
using LANNOLIX.AssetBundleSystem;

public class LevelUpTransitionOverlay : OverlayScreenGroup
{
    /// <summary>
    /// Owner ID shared by both SetBusy calls, so the clear in ClaimAndShowRewards matches the set
    /// in OnActivate.
    /// </summary>
    private const string PRESTIGE_ID = "Prestige";
    
    [Header("Anim Params")]
    [Tooltip("Time spent showing old level before prestige-up animation begins")]
    [SerializeField] private float prestigeIntroDuration = 2f;
    [Tooltip("Time after prestige-up anim starts before message bar is revealed")]
    [SerializeField] private float prestigeMessageDelay = 0.2f;
    [Tooltip("Time after all animations/fx have finished before window closes and hex flies to cover Social level hex")]
    [SerializeField] private float levelRevealWaitDuration = 2f;
    [Tooltip("Wait time after hex covers social level hex, until level up rewards screen appears")]
    [SerializeField] private float levelRewardsDelay = 1f;
    
    [SerializeField] private LevelHex popupLevelHex;
    [SerializeField] private LocText levelUpMessage;
    [SerializeField] private AnimatedSetActive levelUpMessageVisibilityController;
    [SerializeField] private GameObject hexObjToClone;
    
    [Header("External References")]
    [SerializeField] private ClonedUiAnimator hexMotionController;
    [SerializeField] private RectTransform targetMotionRect;
    [SerializeField] private Camera targetMotionRectCam;
    [SerializeField] private LevelHex socialLevelHex;

    /// <summary>
    /// Stored by SetupForNewLevel and read later by the motion callbacks and the reward claim.
    /// </summary>
    private int _newLevel;
    private int _currPrestige;
    private bool _didPrestigeIncrease = false;
    private Action _rewardFlowCompleteCallback;

    /// <summary>
    /// A sorted dictionary, so reward batches are read in ascending key order.
    /// </summary>
    private SortedDictionary<int, List<LevelRewards>> storedLevelRewards;
    /// <summary>
    /// Built in ClaimAndShowRewards and reused by OnRewardFlowComplete for granting and the
    /// currency effect.
    /// </summary>
    private ItemData[] rewardedItems;

    /// <summary>
    /// Overrides Awake and only calls Initialize.
    /// </summary>
    protected override void Awake()
    {
        Initialize();
    }

    public override void Initialize()
    {
        if (AnywhereCoroutine.Instance != null)
        {
            // Loads the bundle that LevelHex reads frames from, using the same name as its key
            // with keepAlive set; OnDestroy unloads it with that pair. The load is skipped when no
            // AnywhereCoroutine instance exists.
            var loadParams = new AssetBundleManager.LoadParams()
            {
                bundleName = LevelHex.frameBundleName,
                bundleKey = LevelHex.frameBundleName,
                keepAlive = true
            };
            AnywhereCoroutine.Instance.StartCoroutine(AssetBundleManager.instance.LoadAssetBundle(loadParams));
        }

        // The overlay starts hidden until SetupForNewLevel activates it.
        gameObject.SetActive(false);
        base.Initialize();
    }

    private void OnDestroy()
    {
        if (AssetBundleManager.instance)
        {
            AssetBundleManager.instance.UnloadAssetBundle(LevelHex.frameBundleName, LevelHex.frameBundleName);
        }
    }

    // API /////////////////////////////////////////////////////////////////

    public void SetupForNewLevel(int oldLevel, int newLevel, int currPrestige, bool didPrestigeIncrease, 
        SortedDictionary<int, List<LevelRewards>> rewardPacket, Action onRewardFlowComplete)
    {
        _newLevel = newLevel;
        _currPrestige = currPrestige;
        _didPrestigeIncrease = didPrestigeIncrease;
        
        storedLevelRewards = rewardPacket;
        _rewardFlowCompleteCallback = onRewardFlowComplete;

        if (!didPrestigeIncrease)
        {
            // The normal path shows the new level at the current prestige right away.
            SetupLevelHex(newLevel, currPrestige);
            levelUpMessage.SetTextByIDFormat("level_x_achieved", newLevel);
        }
        else
        {
            // The prestige path first shows the old level at the previous rank. For example, with
            // currPrestige 3, the hex loads "prestige_2" while the message is formatted with 3.
            // PrestigeUpSequence later swaps in the new values.
            SetupLevelHex(oldLevel, currPrestige - 1);
            levelUpMessage.SetTextByIDFormat("prestige_x_achieved", currPrestige);
        }
        
        Activate();
    }
    
    public override void OnActivate()
    {
        base.OnActivate();
        // Set busy here and cleared in ClaimAndShowRewards, so a level-up
        // or prestige flow must reach its end for the menu to be usable again.
        RainierManager.instance._mainMenuController.SetBusy(true, PRESTIGE_ID);

        if (_didPrestigeIncrease)
        {
            AnywhereCoroutine.Instance.StartCoroutine(PrestigeUpSequence());
        }
        else
        {
            // The level-up message shows at once here, while the prestige path reveals it after
            // prestigeMessageDelay.
            levelUpMessageVisibilityController.Show();
            AnywhereCoroutine.Instance.StartCoroutine(LevelUpSequence());
        }
    }

    public override void OnDeActivate()
    {
        base.OnDeActivate();
        // Hides the message so the next activation starts with it hidden.
        levelUpMessageVisibilityController.Hide();
    }

    // HELPERS ///////////////////////////////////////////////////////////

    private void SetupLevelHex(int level, int prestigeLevel)
    {
        popupLevelHex.SetupHex(level, prestigeLevel);
    }

    private IEnumerator LevelUpSequence()
    {
        popupLevelHex.PlayBgShineEffect();

        yield return new WaitForSeconds(levelRevealWaitDuration);

        // Starting the motion hides this overlay through MotionStarted, and MotionEnded continues
        // the flow.
        var movingUiPane = this.hexMotionController.CloneAndMoveUiToMatchRect(
            hexObjToClone, 
            targetMotionRect,
            targetMotionRectCam,
            MotionStarted, 
            MotionEnded);
        var localizer = movingUiPane.GetComponentInChildren<LocText>();
        // Disables the clone's first LocText, found on the clone or its children, so that
        // component stops running on the copy.
        if (localizer != null) localizer.enabled = false;
    }

    private void MotionStarted(GameObject clone)
    {
        Deactivate();
    }
    
    private void MotionEnded(GameObject clone)
    {
        socialLevelHex.SetupHex(_newLevel, _currPrestige);
        socialLevelHex.PlayImpactEffect();
        Destroy(clone);
        
        // After levelRewardsDelay seconds the command runs with this overlay as its scope and
        // claims the rewards.
        AnywhereCoroutine.Instance.YieldForSeconds(levelRewardsDelay).ThenExecute(Command.Obtain(this,
            scope =>
            {
                scope.ClaimAndShowRewards();
            })
        );
    }

    private void ClaimAndShowRewards()
    {
        // The busy flag is cleared before rewards are built, so the menu becomes usable even if no
        // rewards overlay is assigned.
        RainierManager.instance._mainMenuController.SetBusy(false, PRESTIGE_ID);

        if (ItemSetDatabaseManager.instance == null || ItemSetDatabaseManager.instance.ItemSets == null)
        {
            // Without an item set database, two fixed mock items are used instead of the packet.
            rewardedItems = GetMockRewards();
        }
        else
        {
            var itemSetCache = ItemSetDatabaseManager.instance.ItemSets;
            var itemSetsList = new List<ItemData>();
            foreach (KeyValuePair<int, List<LevelRewards>> unlockedRewardBatch in storedLevelRewards)
            {
                foreach (LevelRewards freeReward in unlockedRewardBatch.Value)
                {
                    itemSetCache.TryGetValue(freeReward.ItemSetId, out ItemSet itemSet);
                    // Reward entries whose item set has a null or empty itemSetId are skipped.
                    if (!string.IsNullOrEmpty(itemSet.itemSetId))
                    {
                        // Flattens every item of every matching set across all batches, keeping
                        // duplicates. For example, two batches each granting one set of 3 items
                        // give 6 items.
                        itemSetsList.AddRange(itemSet.itemSet);
                    }
                }
            }

            rewardedItems = itemSetsList.ToArray();
        }

        var options = new RewardOverlaysController.LevelUpRewardOptions
        {
            newLevel = _newLevel,
            prestigeLevel = _currPrestige,
            onRewardScreenClosed = OnRewardFlowComplete,
            buttonText = "global_collect"
        };

        // If the rewards overlay is not assigned, OnRewardFlowComplete is never reached and the
        // stored callback does not run.
        if (RainierManager.instance._mainMenuController.overlays.rewardsOverlay)
        {
            RainierManager.instance._mainMenuController.overlays.rewardsOverlay.Activate
                (rewardedItems, options);
        }
    }

    private void OnRewardFlowComplete()
    {
        // Chains item granting for the level-up action type, then the currency effect on the same
        // items, and finally the stored completion callback.
        AsyncWrapper.WrapperAsync(RainierManager.instance._mainMenuController.overlays.contentItemGrantingOverlay.ActivateAsync(rewardedItems,
            ActionGroupType.PLAYER_LEVEL_UP,
            () => {
                RainierManager.instance._mainMenuController.globalObjects.currencyEffect.Init(
                    rewardedItems,
                    Command.Obtain(
                        this,
                        scope => { scope._rewardFlowCompleteCallback?.Invoke(); })
                );
            }));
    }

    private ItemData[] GetMockRewards()
    {
        ItemData[] rewardedItems = new ItemData[2];

        // Mock rewards: 200 soft currency and 100 hard currency.
        rewardedItems[0].amount = 200;
        rewardedItems[0].clientId = "Coins";
        rewardedItems[0].itemType = ItemData.ItemType.SOFT_CURRENCY;

        rewardedItems[1].amount = 100;
        rewardedItems[1].clientId = "Gems";
        rewardedItems[1].itemType = ItemData.ItemType.HARD_CURRENCY;

        return rewardedItems;
    }

    /// <summary>
    /// The prestige path continues here to the rewards screen and the grant, as the level-up path does.
    /// </summary>
    private void PrestigeMotionEnded(GameObject clone)
    {
        socialLevelHex.SetupHex(_newLevel, _currPrestige);
        socialLevelHex.PlayImpactEffect();
        Destroy(clone);
        AnywhereCoroutine.Instance.YieldForSeconds(levelRewardsDelay).ThenExecute(Command.Obtain(this,
            scope =>
            {
                scope.ClaimAndShowRewards();
            })
        );
    }

    /// <summary>
    /// With the default timings, the old hex shows for 2 s, the new hex appears, the message
    /// follows 0.2 s later and the clone flies 2 s after that, 4.2 s in total. The level-up path
    /// waits only levelRewardsDelay's sibling, levelRevealWaitDuration, which is 2 s.
    /// </summary>
    private IEnumerator PrestigeUpSequence()
    {
        popupLevelHex.PlayPrestigeUpEffect();

        yield return new WaitForSeconds(prestigeIntroDuration);
        // Swaps the hex from the old level and previous rank to the new level and current
        // prestige.
        SetupLevelHex(_newLevel, _currPrestige);
        popupLevelHex.PlayBgShineEffect();

        yield return new WaitForSeconds(prestigeMessageDelay);
        levelUpMessageVisibilityController.Show();           /// Show message "Prestige x Reached"

        yield return new WaitForSeconds(levelRevealWaitDuration);

        var movingUiPane = this.hexMotionController.CloneAndMoveUiToMatchRect(
            hexObjToClone, 
            targetMotionRect,
            targetMotionRectCam,
            MotionStarted,
            PrestigeMotionEnded);
        var localizer = movingUiPane.GetComponentInChildren<LocText>();
        if (localizer != null) localizer.enabled = false;
    }
}
