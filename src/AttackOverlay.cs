/*
 * Shows a card's attacks, abilities and retreat entry as an overlay anchored to the card, and
 * turns clicks on those entries into action attempts or a retreat. Show records the card and
 * builds its rows from pooled entries before opening the menu. OnOpen then grows the list region's
 * height, and OnClose shrinks it and returns the overlay to its holding parent. The same actions
 * can also be listed in a shared modal drawer; while that drawer is open, refreshes update its
 * rows in place. currentCard is the shared state: it blocks further Show calls until OnClose
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchLogic;
using RainierClientSDK;
using CardDatabase.DataAccess;
using LANNOLIX.Shared.Utils;
using LANNOLIX.Coroutines;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Modals.Options;
using LANNOLIX.Modals.Container;
using LANNOLIX.Localization;
using LANNOLIXTextMeshPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class AttackOverlay : BattleMenu, IRefreshableActionDisplay
{
	/// <summary>
	/// Used as the key for both Block and Unblock on the end turn button, so OnClose lifts exactly
	/// the block that OnOpen placed.
	/// </summary>
	private const string blockingKey = "AttackOverlay";

	[Header("Prefab References")]
	[SerializeField]
	private AttackOption attackPrefab;

	[SerializeField]
	private AbilityOption abilityPrefab;

	[SerializeField]
	private SpacerOption spacerPrefab;

	[SerializeField]
	private WeakResistRetreatBar retreatHeaderPrefab;

	[Header("Internal Scene References")]
	[SerializeField]
	private AnimatedSetActive attackScrollActiveSetter;

	[SerializeField]
	private Transform contentParent;

	[SerializeField]
	private VerticalLayoutGroup listLayout;

	[SerializeField]
	private RectTransform expandingRegion;

	[SerializeField]
	private AttackEntryAssetRegistry attackAssets;

	[Header("Weakness Resist References")]
	[SerializeField]
	private WeakResistRetreatBar weakResistRetreatInfoDisplay;

	[SerializeField]
	private GameObject closeHitbox;

	[Header("External Scene References")]
	[SerializeField]
	private Transform parentWhileClosed;

	[SerializeField]
	private StackCardOverlay stackOverlay;

	[SerializeField]
	private AttackOverlayHUD attackHUD;

	[SerializeField]
	private CardMover attackMover;

	[SerializeField]
	private CardMover pendingRetreatMover;

	[SerializeField]
	private HandFanController handCollapseController;

	[SerializeField]
	private AnimatedSetActive backgroundCover;

	[SerializeField]
	private AttackEntryAssetRegistry attackUiAssets;

	[Header("UI Variables")]
	[SerializeField]
	private Vector3 OverlayOffset;

	[SerializeField]
	private AnimationCurve openCurve;

	[SerializeField]
	private AnimationCurve closeCurve;

	[SerializeField]
	private float attackListTopPadding = 0.15f;

	[SerializeField]
	private float attackListBottomPadding = 0.05f;

	[SerializeField]
	private float closedWindowHeight = 0.3f;

	[SerializeField]
	private float maxWindowHeight = 800.0f;

	[SerializeField]
	private float maxOpenDuration = 1.0f;

	[SerializeField]
	private float maxCloseDuration = 1.0f;

	[SerializeField]
	private int framesToWaitOnRefresh = 1;

	/// <summary>
	/// Pooled ability rows. New entries are instantiated only when more are needed, and rows beyond
	/// the current count are deactivated rather than removed.
	/// </summary>
	private List<AbilityOption> abilityOptions = new List<AbilityOption>();

	/// <summary>
	/// Pooled attack rows, grown and reused the same way as abilityOptions.
	/// </summary>
	private List<AttackOption> attackOptions = new List<AttackOption>();

	/// <summary>
	/// Non-null while an expand or collapse coroutine runs. Each coroutine sets it back to null
	/// when it finishes, and isAnimating reads it.
	/// </summary>
	private Coroutine resizeMotionCoroutine;

	/// <summary>
	/// Created on the first population and then reused. Its height is applied only when it is
	/// created.
	/// </summary>
	private SpacerOption topSpacer;

	private SpacerOption bottomSpacer;

	/// <summary>
	/// Built lazily in Show. After a close that did not come from an action, it is queued on the
	/// card's positioner so highlights are re-evaluated once the card has moved back.
	/// </summary>
	private CardAnimEventTrigger cachedReEvaluateEvent;

	/// <summary>
	/// Rows spawned by the modal drawer. RefreshUiActionDisplay sets these up again in order
	/// instead of recreating them.
	/// </summary>
	private IEnumerable<ModalDrawerOption> spawnedActionListContents;

	private bool isOverlayActionListOpen;

	/// <summary>
	/// Row count captured when the drawer opens. A refresh that yields a different count closes the
	/// drawer and reopens it.
	/// </summary>
	private int actionListCount;

	private bool isMyTurn;

	private WeakResistRetreatBar spawnedRetreatHeader;

	public Action OnCloseOverlay;

	/// <summary>
	/// Mover used in place of attackMover on the next OnOpen. Show sets it and OnClose clears it.
	/// </summary>
	private CardMover overrideAttackMover;

	public bool isAnimating
	{
		get
		{
			return resizeMotionCoroutine != null;
		}
	}

	public List<AbilityOption> AbilityOptions
	{
		get
		{
			return abilityOptions;
		}
	}

	public List<AttackOption> AttackOptions
	{
		get
		{
			return attackOptions;
		}
	}

	public RetreatOption RetreatOption
	{
		get
		{
			return weakResistRetreatInfoDisplay.RetreatButton;
		}
	}

	/// <summary>
	/// While this is non-null, Show returns early. OnClose sets it back to null.
	/// </summary>
	public Card3D currentCard { get; private set; }

	/// <summary>
	/// True while a close is driven by choosing an action. When it is set, OnClose and
	/// CleanupOnActionListClose do not send the card back to its previous mover.
	/// </summary>
	public bool closedViaActionClick { get; private set; }

	public string lastClickedActionName { get; private set; }

	/// <summary>
	/// Action name for which a click does not move the card to the local focus mover; see
	/// ShouldSuppressReturnToOwner.
	/// </summary>
	public static readonly string VUnionFormationActionName = "union_function";

	public bool IsMyTurn()
	{
		return isMyTurn;
	}

	/// <summary>
	/// Stores the scene this overlay lives in and subscribes to scene unloads, so the object can
	/// destroy itself when that scene goes away.
	/// </summary>
	public override void RegisterCallbacks(MatchManager matchManager)
	{
		matchManager.AddMatchStateChangedCallback(OnMatchStateChanged);
		initialScene = gameObject.scene;
		SceneManager.sceneUnloaded += FAILSAFE_1_0_1_DestroySelfOnMatchSceneUnload;
	}

	/// <summary>
	/// A destroyed Unity object compares as false, so Destroy is skipped if the overlay is already
	/// gone. The handler unsubscribes whenever the stored scene unloads, whether or not it
	/// destroyed anything.
	/// </summary>
	private void FAILSAFE_1_0_1_DestroySelfOnMatchSceneUnload(Scene unloadedScene)
	{
		if (this && gameObject && unloadedScene == initialScene)
		{
			Destroy(gameObject);
		}

		if (unloadedScene == initialScene)
		{
			SceneManager.sceneUnloaded -= FAILSAFE_1_0_1_DestroySelfOnMatchSceneUnload;
		}
	}

	private Scene initialScene;

	private void OnMatchStateChanged(MatchManager.MatchState matchState)
	{
		// Only the LocalTurn state counts as the local player's turn. Every other state disables
		// the server action senders.
		isMyTurn = matchState == MatchManager.MatchState.LocalTurn;
		SetSenderInteractability(isMyTurn);
	}

	public void Show(Card3D card, CardMover overrideCardMover = null, bool showHud = true)
	{
		if (cachedReEvaluateEvent == null)
		{
			cachedReEvaluateEvent = new CardAnimEventTrigger(ReEvaluateHighlightsForCard, true);
		}

		// A second Show while a card is already shown is ignored; the overlay must close before
		// another card can be shown.
		if (currentCard != null)
		{
			return;
		}

		card.SetHighlight(HighlightView.HighlightState.OFF);
		card.view.suppressSelectionHighlight = true;
		gameObject.SetLayerRecursively(9);
		currentCard = card;
		weakResistRetreatInfoDisplay.SetupStrengthWeakDisplay(card);
		overrideAttackMover = overrideCardMover;
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(card.view.graphic.UseHighResIllustration(useHighRes: true));
		// If populating throws, currentCard is reset so the guard above does not block later Show
		// calls. The exception is then logged and rethrown, and the menu is not opened.
		try
		{
			PopulateOptions(card);
		}
		catch (Exception exception)
		{
			currentCard = null;
			Console.WriteLine(exception);
			throw;
		}

		// Open runs after population, so the list that OnOpen's expand animation measures already
		// contains the new rows.
		Open();
		attackScrollActiveSetter.Show();
		if (showHud)
		{
			attackHUD.SetupForCard(this, card);
		}

		MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.attackCardView);
		backgroundCover?.Show();
	}

	/// <summary>
	/// Returns at once unless a card is shown and the menu is open. Otherwise it waits
	/// framesToWaitOnRefresh frames and then either re-sets up the drawer rows, when the drawer
	/// list is open, or repopulates the overlay entries.
	/// </summary>
	public void RefreshActionUsability()
	{
		if (!currentCard || !isOpen)
		{
			return;
		}

		ICommand itemAction = (isOverlayActionListOpen ? Command.Obtain(this, delegate (AttackOverlay overlay)
		{
			overlay.RefreshUiActionDisplay();
		}) : Command.Obtain(this, currentCard, delegate (AttackOverlay overlay, Card3D card)
		{
			overlay.PopulateOptions(card);
		}));
		if (itemAction != null)
		{
			AnywhereCoroutine.Instance.YieldForFrames(framesToWaitOnRefresh, true).ThenExecute(itemAction);
		}
	}

	public void OpenStackOverlayForCurrentCard()
	{
		// The stack overlay is not opened while closes are paused.
		if (!pauseClose)
		{
			stackOverlay.Show(currentCard);
		}
	}

	/// <summary>
	/// The retreat header must exist before GetUiDisplayDrawerSetup reads its RectTransform. The
	/// overlay's scroll list is hidden while the drawer is shown. The drawer's options and their
	/// count are kept so later refreshes can reuse the rows and compare counts.
	/// </summary>
	public void OpenCardActionModalDrawerForCurrentCard()
	{
		SetupUiRetreatHeader();
		attackHUD.BringAttackCardIntoListMover(currentCard, ManagerSingleton<RainierManager>.instance.genericModalDrawer.Drawer.ControlledRect);
		attackScrollActiveSetter.Hide();
		ManagerSingleton<RainierManager>.instance.genericModalDrawer.SetupModalDrawer(GetUiDisplayDrawerSetup(), GetCombinedSetupDataForUiActionDisplay(currentCard, AttemptActionFromUiSelection, attackUiAssets));
		spawnedActionListContents = ManagerSingleton<RainierManager>.instance.genericModalDrawer.Drawer.CurrentOptions;
		actionListCount = spawnedActionListContents.Count();
		isOverlayActionListOpen = true;
	}

	private ModalDrawerSetupData GetUiDisplayDrawerSetup()
	{
		// The drawer's close callback is CleanupOnActionListClose, and it receives the spawned
		// retreat header's RectTransform, so SetupUiRetreatHeader must run first.
		return new ModalDrawerSetupData("action_list", null, new BottomButtonSetup(true, "global_close", true, null, null), new AuxiliaryButtonSetup(false, null, null, null), ModalElementContainer.BlockerState.CLOSE, UIDrawer.ModalDrawerHeaderType.DEFAULT, false, true, CleanupOnActionListClose, PlayerID.UNKNOWN, spawnedRetreatHeader.transform as RectTransform, false);
	}

	private void SetupUiRetreatHeader()
	{
		// The header is instantiated once and reactivated on every open. CleanupOnActionListClose
		// deactivates it and parents it back under this overlay.
		if (!spawnedRetreatHeader)
		{
			spawnedRetreatHeader = Instantiate(retreatHeaderPrefab);
		}

		spawnedRetreatHeader.gameObject.SetActive(value: true);
		spawnedRetreatHeader.SetupStrengthWeakDisplay(currentCard);
		spawnedRetreatHeader.SetupRetreatEntry(currentCard, RetreatClicked, attackUiAssets);
	}

	/// <summary>
	/// Builds the drawer rows: first the extracted abilities plus the appended passive and
	/// triggered ones, then the attacks. The ability index counts across that combined ability
	/// list, while the attack index counts attacks only; these are the indices that CanUseAbility
	/// and CanUseAttack compare against the card's focus values. The method is static, so any card,
	/// callback and asset registry can be passed in.
	/// </summary>
	public static List<ModalDrawerOption.ModalOptionSetupData> GetCombinedSetupDataForUiActionDisplay(Card3D targetCard, Action<Card3D, MatchAction> onActionSelected, AttackEntryAssetRegistry attackAssetRegistry)
	{
		IEnumerable<KeyValuePair<CardActionDataRow, MatchAction>> allActions = ActionListUtils.CompileAllActions(targetCard);
		List<KeyValuePair<CardActionDataRow, MatchAction>> passiveAndTriggered = ActionListUtils.CompilePassiveAndActiveAbilities(targetCard);
		List<KeyValuePair<CardActionDataRow, MatchAction>> attacks = new List<KeyValuePair<CardActionDataRow, MatchAction>>();
		List<KeyValuePair<CardActionDataRow, MatchAction>> abilities = new List<KeyValuePair<CardActionDataRow, MatchAction>>();

		ActionListUtils.ExtractAttacksAndAbilities(allActions, abilities, out var numAbilities, attacks, out var numAttacks);

		abilities.AddRange(passiveAndTriggered);
		List<ModalDrawerOption.ModalOptionSetupData> setupData = new List<ModalDrawerOption.ModalOptionSetupData>();
		int optionIndex = 0;
		foreach (KeyValuePair<CardActionDataRow, MatchAction> ability in abilities)
		{
			bool canUseAbility = CanUseAbility(targetCard, ability.Value, optionIndex);
			// A null data row counts as having no description text.
			bool hasDescText = !string.IsNullOrEmpty(ability.Key?.Text);
			bool hasPassiveAspect = DoesAbilityHavePassiveAspect(ability.Key, targetCard);
			setupData.Add(GetUiAbilitySetup(targetCard, canUseAbility, hasPassiveAspect, hasDescText, ability, onActionSelected, attackAssetRegistry));
			optionIndex++;
		}

		int attackIndex = 0;
		foreach (KeyValuePair<CardActionDataRow, MatchAction> attack in attacks)
		{
			bool canUseAttack = CanUseAttack(targetCard, attack.Value, attackIndex);
			bool hasDescText = !string.IsNullOrEmpty(attack.Key?.Text);
			setupData.Add(GetUiAttackSetup(targetCard, attack, canUseAttack, hasDescText, onActionSelected, attackAssetRegistry));
			attackIndex++;
		}

		return setupData;
	}

	private static AttackOption.AttackOptionSetupData GetUiAttackSetup(Card3D targetCard, KeyValuePair<CardActionDataRow, MatchAction> attack, bool canUse, bool hasDescText, Action<Card3D, MatchAction> attackSelectedCallback, AttackEntryAssetRegistry attackAssetRegistry)
	{
		// The asset is picked from the action, whether it is usable, the card's typing and whether
		// there is description text.
		return new AttackOption.AttackOptionSetupData(attack.Key, attack.Value as CardAction, targetCard, canUse, attackSelectedCallback, attackAssetRegistry.GetAssetForAttackEntry(attack.Value, canUse, targetCard.cardInfo.cardTyping, hasDescText), true, true);
	}

	private static AbilityOption.AbilityOptionSetupData GetUiAbilitySetup(Card3D targetCard, bool canUse, bool hasPassiveAspect, bool hasDescText, KeyValuePair<CardActionDataRow, MatchAction> ability, Action<Card3D, MatchAction> abilitySelectedCallback, AttackEntryAssetRegistry attackAssetRegistry)
	{
		PassiveAction passiveAction = null;
		if (hasPassiveAspect)
		{
			passiveAction = FindPassiveActionOnCard(targetCard.cardInfo, ability.Key);
		}

		// An entry is passive-only when it has a passive aspect and no match action to use.
		bool isPassiveOnly = hasPassiveAspect && ability.Value == null;
		return new AbilityOption.AbilityOptionSetupData(targetCard, canUse, abilitySelectedCallback, attackAssetRegistry.GetAssetForAbilityEntry(ability.Value, canUse, isPassiveOnly, targetCard.cardInfo.cardTyping, hasDescText), hasDescText, ability.Key, ability.Value, passiveAction, true);
	}

	private void RefreshUiActionDisplay()
	{
		if (!isOverlayActionListOpen)
		{
			return;
		}

		List<ModalDrawerOption.ModalOptionSetupData> combinedSetupDataForUiActionDisplay = GetCombinedSetupDataForUiActionDisplay(currentCard, AttemptActionFromUiSelection, attackUiAssets);
		// The rows are reused positionally, so a change in count cannot be patched in place and
		// the drawer is rebuilt instead.
		if (combinedSetupDataForUiActionDisplay.Count != actionListCount)
		{
			Debug.LogError("Somehow the total number of elements has changed during a refresh. We'll need to close and reopen to do a full setup again.");
			ManagerSingleton<RainierManager>.instance.genericModalDrawer.CloseDrawer();
			OpenCardActionModalDrawerForCurrentCard();
		}
		else
		{
			int setupIndex = 0;
			ModalElementContainer drawer = ManagerSingleton<RainierManager>.instance.genericModalDrawer.Drawer;
			foreach (ModalDrawerOption spawnedActionListContent in spawnedActionListContents)
			{
				// On a type mismatch, setupIndex does not advance, so the next row is matched against
				// this same setup entry.
				if (!SanityCheckType(spawnedActionListContent, combinedSetupDataForUiActionDisplay[setupIndex]))
				{
					Debug.LogError($"There's a mismatch of modal option and modal setup data! Content is type {spawnedActionListContent.GetType()} and setup is type {combinedSetupDataForUiActionDisplay[setupIndex].GetType()}");
					continue;
				}

				spawnedActionListContent.Setup(drawer, combinedSetupDataForUiActionDisplay[setupIndex]);
				setupIndex++;
			}

			// The retreat header is refreshed after the rows so it shows the card's current
			// retreat state.
			SetupUiRetreatHeader();
		}
	}

	/// <summary>
	/// An iterator, so nothing runs until it is enumerated. It yields, in order: drawer rows, the
	/// drawer's retreat button, the overlay's ability rows, the overlay's attack rows and the
	/// overlay's retreat option. Drawer rows are enumerated as CardActionOption.
	/// </summary>
	public override IEnumerable<IServerActionSender> GetServerActionSenders()
	{
		int numElements = ((spawnedActionListContents == null) ? 0 : actionListCount);
		if (numElements > 0)
		{
			foreach (CardActionOption item in spawnedActionListContents)
			{
				if (item != null)
				{
					yield return item;
				}
			}
		}

		if (spawnedRetreatHeader != null)
		{
			yield return spawnedRetreatHeader.RetreatButton;
		}

		numElements = ((abilityOptions == null) ? 0 : abilityOptions.Count);
		for (int i = 0; i < numElements; i++)
		{
			yield return abilityOptions[i];
		}

		numElements = ((attackOptions == null) ? 0 : attackOptions.Count);
		for (int i = 0; i < numElements; i++)
		{
			yield return attackOptions[i];
		}

		if (RetreatOption != null)
		{
			yield return RetreatOption;
		}
	}

	/// <summary>
	/// Returns true only when an ability row meets ability setup data or an attack row meets attack
	/// setup data; any other pairing gives false.
	/// </summary>
	public static bool SanityCheckType(ModalDrawerOption option, ModalDrawerOption.ModalOptionSetupData optionSetup)
	{
		if (option is AbilityOption && optionSetup.EntryType() == ModalDrawerEntryType.AbilityButton)
		{
			return true;
		}

		if (option is AttackOption && optionSetup.EntryType() == ModalDrawerEntryType.AttackButton)
		{
			return true;
		}

		return false;
	}

	private void PopulateOptions(Card3D card)
	{
		List<KeyValuePair<CardActionDataRow, MatchAction>> passiveAndTriggered = ActionListUtils.CompilePassiveAndActiveAbilities(card);
		IEnumerable<KeyValuePair<CardActionDataRow, MatchAction>> allActions = ActionListUtils.CompileAllActions(card);
		// Also passes the card's allPossibleUsable actions through to PopulateAttackOverlay.
		PopulateAttackOverlay(card, passiveAndTriggered, allActions, card.cardInfo.allPossibleUsable);
	}

	/// <summary>
	/// Splits the actions into abilities and attacks and appends the passive ones to the abilities.
	/// It then grows the pools, sets up abilities from sibling index 0 and attacks right after
	/// them, moves VStar-power abilities, sets the retreat entry and hides attacks for cards whose
	/// owner is not an ActiveController. Finally it ensures the spacers exist and rebuilds the
	/// layout.
	/// </summary>
	private void PopulateAttackOverlay(Card3D card, List<KeyValuePair<CardActionDataRow, MatchAction>> passiveAndTriggered, IEnumerable<KeyValuePair<CardActionDataRow, MatchAction>> allActions, IEnumerable<MatchAction> usableActions)
	{
		List<KeyValuePair<CardActionDataRow, MatchAction>> abilities = new List<KeyValuePair<CardActionDataRow, MatchAction>>();
		List<KeyValuePair<CardActionDataRow, MatchAction>> attacks = new List<KeyValuePair<CardActionDataRow, MatchAction>>();
		ActionListUtils.ExtractAttacksAndAbilities(allActions, abilities, out var numAbilities, attacks, out var numAttacks);
		abilities.AddRange(passiveAndTriggered);
		// The ability pool needs room for the extracted abilities plus the appended passive and
		// triggered ones.
		SpawnAbilityEntries(abilityOptions.Count, numAbilities + passiveAndTriggered.Count);
		int index = SetupAbilities(0, abilities, card);
		SpawnAttackEntries(attackOptions.Count, numAttacks);
		index = SetupAttacks(index, attacks, card);
		ReparentVStarAbilities(index, abilities);
		weakResistRetreatInfoDisplay.SetupRetreatEntry(card, RetreatClicked, attackAssets);
		HideAttacksForBenchedDaldedor(card);
		SetupTopPaddingSpacer(attackListTopPadding);
		// Abilities are placed starting at sibling index 0, so the top spacer is moved back to the
		// first position after every population.
		topSpacer.transform.SetSiblingIndex(0);
		SetupBottomPaddingSpacer(attackListBottomPadding);
		RebuildListLayout();
	}

	private void SpawnAttackEntries(int createdAttacks, int numAttacks)
	{
		// Starts at the current pool size, so only the shortfall is spawned. For example, with 3
		// pooled and 5 needed, two entries are created; with 5 pooled and 3 needed, none are.
		for (int i = createdAttacks; i < numAttacks; i++)
		{
			var item = Instantiate(attackPrefab, contentParent);
			attackOptions.Add(item);
		}
	}

	private void SpawnAbilityEntries(int numCreatedAbilities, int numAbilities)
	{
		for (int i = numCreatedAbilities; i < numAbilities; i++)
		{
			var item = Instantiate(abilityPrefab, contentParent);
			abilityOptions.Add(item);
		}
	}

	private void SetupTopPaddingSpacer(float height)
	{
		// Created once; later calls leave both the spacer and its height as they are.
		if (topSpacer == null)
		{
			topSpacer = Instantiate(spacerPrefab, contentParent);
			topSpacer.SetupSpacer(height);
		}
	}

	private void SetupBottomPaddingSpacer(float height)
	{
		if (bottomSpacer == null)
		{
			bottomSpacer = Instantiate(spacerPrefab, contentParent);
			bottomSpacer.SetupSpacer(height);
		}
	}

	/// <summary>
	/// Returns the sibling index that follows the last ability placed, and the attacks continue
	/// from there. Each index i is checked against card.abilityFocused, both to limit usability and
	/// to aim the tutorial focus at that row. Pooled rows beyond count are deactivated.
	/// </summary>
	private int SetupAbilities(int startSiblingIndex, List<KeyValuePair<CardActionDataRow, MatchAction>> abilities, Card3D card)
	{
		int siblingIndex = startSiblingIndex;
		int count = abilities.Count;
		int i;
		for (i = 0; i < count; i++)
		{
			MatchAction matchAction = abilities[i].Value;
			bool canUseAbility = CanUseAbility(card, matchAction, i);
			PassiveAction passiveAction = null;
			// Starts out as "has a passive aspect" and is cleared when the ability also has an
			// active match action, leaving true only for purely passive entries.
			bool isPassiveOnly = DoesAbilityHavePassiveAspect(abilities[i].Key, card);
			if (isPassiveOnly)
			{
				passiveAction = FindPassiveActionOnCard(card.cardInfo, abilities[i].Key);
				if (matchAction != null)
				{
					isPassiveOnly = false;
				}
			}

			// Empty text counts as no description text.
			bool hasDescText = !string.IsNullOrEmpty(abilities[i].Key.Text);
			abilityOptions[i].Setup(setupData: new AbilityOption.AbilityOptionSetupData(card, canUseAbility, AttemptActionFromAttackOverlayClick, attackAssets.GetAssetForAbilityEntry(abilities[i].Value, canUseAbility, isPassiveOnly, card.cardInfo.cardTyping, hasDescText), hasDescText, abilities[i].Key, abilities[i].Value, passiveAction, true), parentDrawer: null);
			abilityOptions[i].gameObject.SetActive(value: true);
			abilityOptions[i].transform.SetSiblingIndex(siblingIndex);
			if (card.abilityFocused == i)
			{
				FTUEMatchManager.Instance.SetFocusPos(abilityOptions[i].ButtonTransform);
			}

			siblingIndex++;
		}

		for (; i < abilityOptions.Count; i++)
		{
			abilityOptions[i].gameObject.SetActive(value: false);
		}

		return siblingIndex;
	}

	/// <summary>
	/// Compares the row's ActionId, as a string, with each passive's actionSourceID and returns the
	/// first match. It returns null when either input is null or when nothing matches.
	/// </summary>
	private static PassiveAction FindPassiveActionOnCard(CardInfo cardInfo, CardActionDataRow cardActionDataRow)
	{
		if (cardInfo != null && cardActionDataRow != null)
		{
			string actionSource = cardActionDataRow.ActionId.ToString();
			foreach (PassiveAction passiveAction in cardInfo.allPassives)
			{
				if (passiveAction.actionSourceID == actionSource)
				{
					return passiveAction;
				}
			}
		}

		return null;
	}

	private int SetupAttacks(int startSiblingIndex, List<KeyValuePair<CardActionDataRow, MatchAction>> attacks, Card3D card)
	{
		int siblingIndex = startSiblingIndex;
		int count = attacks.Count;
		int i;
		for (i = 0; i < count; i++)
		{
			MatchAction matchAction = attacks[i].Value;
			bool canUseAttack = CanUseAttack(card, matchAction, i);
			bool hasDescText = !string.IsNullOrEmpty(attacks[i].Key.Text);
			attackOptions[i].Setup(setupData: new AttackOption.AttackOptionSetupData(attacks[i].Key, attacks[i].Value as CardAction, card, canUseAttack, AttemptActionFromAttackOverlayClick, attackAssets.GetAssetForAttackEntry(matchAction, canUseAttack, card.cardInfo.cardTyping, hasDescText), true, true), parentDrawer: null);
			// Interactability is re-checked through IsMyTurn, so it follows turn changes without
			// repopulating.
			attackOptions[i].SetCanInteract((Func<bool>)IsMyTurn);
			attackOptions[i].gameObject.SetActive(value: true);
			attackOptions[i].transform.SetSiblingIndex(siblingIndex);
			if (card.attackFocused == i)
			{
				FTUEMatchManager.Instance.SetFocusPos(attackOptions[i].ButtonTransform);
			}

			siblingIndex++;
		}

		for (; i < attackOptions.Count; i++)
		{
			attackOptions[i].gameObject.SetActive(value: false);
		}

		return siblingIndex;
	}

	private void ReparentVStarAbilities(int setupIndex, List<KeyValuePair<CardActionDataRow, MatchAction>> abilities)
	{
		// Index i is shared between the two lists, so this relies on abilities having been set up
		// into abilityOptions in the same order.
		for (int i = 0; i < abilityOptions.Count && i < abilities.Count; i++)
		{
			if (abilities[i].Value != null && abilities[i].Value.actionProperties.Contains(ActionProperties.VStarPower))
			{
				// Each VStar-power ability row is moved to the sibling index returned after the
				// attacks were set up.
				abilityOptions[i].transform.SetSiblingIndex(setupIndex);
			}
		}
	}

	/// <summary>
	/// Parses each passive's actionSourceID as an int. A failed parse leaves the value at 0, so
	/// such a passive matches only an ability whose ActionId is 0.
	/// </summary>
	private static bool DoesAbilityHavePassiveAspect(CardActionDataRow abilityInfo, Card3D card)
	{
		return card.cardInfo.allPassives.Any(delegate (PassiveAction passive)
		{
			int.TryParse(passive.actionSourceID, out var sourceActionId);
			return sourceActionId == abilityInfo.ActionId;
		});
	}

	/// <summary>
	/// Usable only when the action is non-null and among the card's active usable actions, it is
	/// the local turn, no operation is processing, and the card has no ability focus (-1) or the
	/// focus equals this index. For example, with abilityFocused set to 1, only index 1 can be
	/// usable.
	/// </summary>
	private static bool CanUseAbility(Card3D card, MatchAction abilityAction, int abilityIndex)
	{
		if (abilityAction != null && card.cardInfo.activeUsableActions.Contains(abilityAction) && MatchManager.instance.IsMyTurn && !MatchManager.instance.IsOperationProcessing && (card.abilityFocused == -1 || card.abilityFocused == abilityIndex))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Unlike CanUseAbility, this checks neither for a null action nor for a processing operation.
	/// </summary>
	private static bool CanUseAttack(Card3D card, MatchAction attackAction, int attackIndex)
	{
		if (card.cardInfo.activeUsableActions.Contains(attackAction) && MatchManager.instance.IsMyTurn && (card.attackFocused == -1 || card.attackFocused == attackIndex))
		{
			return true;
		}

		return false;
	}

	private void HideAttacksForBenchedDaldedor(Card3D card)
	{
		// Attacks are hidden whenever the card's owner is not an ActiveController; the retreat
		// entry and abilities stay as they were set up.
		if (!(card.owner is ActiveController))
		{
			foreach (AttackOption attackOption in attackOptions)
			{
				attackOption.gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Marks the close as action-driven before trying the action, plays the click sound only if
	/// TryUseAction succeeds, and moves the card to the local focus mover unless the action is the
	/// union one. It then closes the overlay.
	/// </summary>
	private void AttemptActionFromAttackOverlayClick(Card3D sourceCard, MatchAction action)
	{
		closedViaActionClick = true;
		lastClickedActionName = action?.actionName ?? "";
		if (sourceCard)
		{
			if (sourceCard.TryUseAction(action))
			{
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.attackButtonClick);
			}


			if (!ShouldSuppressReturnToOwner(lastClickedActionName))
			{
				sourceCard.positioner.StopAllAnimations();
				sourceCard.positioner.SetMover(MatchManager.instance.board.cardFocusLocal);
			}
		}

		HandleOverlayActionClickCleanup();
	}

	public bool ShouldSuppressReturnToOwner(string actionName)
	{
		// Exact, case-sensitive comparison; a null or empty name gives false.
		return !actionName.IsNullOrEmpty() && actionName.Equals(VUnionFormationActionName);
	}

	/// <summary>
	/// Unlike the overlay path, this does not close the overlay itself. closedViaActionClick stays
	/// true, so when the drawer closes, CleanupOnActionListClose closes the menu without sending
	/// the card back. lastClickedActionName is only updated when sourceCard is valid.
	/// </summary>
	private void AttemptActionFromUiSelection(Card3D sourceCard, MatchAction action)
	{
		closedViaActionClick = true;
		if (sourceCard)
		{
			if (sourceCard.TryUseAction(action))
			{
				MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.defaultButtonAudio);
			}


			lastClickedActionName = action?.actionName ?? "";
			if (!ShouldSuppressReturnToOwner(lastClickedActionName))
			{
				sourceCard.positioner.StopAllAnimations();
				sourceCard.positioner.SetMover(MatchManager.instance.board.cardFocusLocal);
			}
		}
	}

	/// <summary>
	/// Retreats only when the clicked card is the player's own, the shown card is at ActiveDaldedor
	/// or Tool, and the match allows retreat. The pending retreat mover is set after the cleanup,
	/// so it is the last mover applied; OnClose skips its own move back because the close is
	/// action-driven.
	/// </summary>
	public void RetreatClicked(Card3D sourceCard, MatchAction action)
	{
		bool canRetreat = NetworkMatchController.currentMatchInfo.canRetreat;
		if (sourceCard.cardInfo.isMyCard && (currentCard.cardInfo.cardEntity.currentPos == BoardPos.ActiveDaldedor || currentCard.cardInfo.cardEntity.currentPos == BoardPos.Tool) && canRetreat)
		{
			MatchAudioCollection.instance?.Play(MatchAudioCollection.instance?.defaultButtonAudio);
			Card3D targetPositioner = sourceCard;
			MatchUserOperations.Retreat("");
			HandleOverlayActionClickCleanup();
			targetPositioner.positioner.SetMover(pendingRetreatMover);
		}
	}

	private void RebuildListLayout()
	{
		// Forces the layout to rebuild now, so listLayout.preferredHeight is current when
		// CurrentTargetHeight reads it.
		LayoutRebuilder.ForceRebuildLayoutImmediate(contentParent as RectTransform);
		listLayout.CalculateLayoutInputVertical();
	}

	private void ReEvaluateHighlightsForCard(CardPositioner positioner)
	{
		positioner.card.ReEvaluateSelectionHighlights();
	}

	/// <summary>
	/// The flag is true only for the duration of the close, so OnClose skips the move back and
	/// hands the flag to the sidebar. It is reset afterwards even if the close was skipped because
	/// closes are paused.
	/// </summary>
	private void HandleOverlayActionClickCleanup()
	{
		closedViaActionClick = true;
		CloseAttackOverlay();
		closedViaActionClick = false;
	}

	/// <summary>
	/// Runs when the drawer closes. The header is hidden and parented back under the overlay.
	/// Without an action click, the card returns to its previous mover and the overlay list is
	/// shown again. isOverlayActionListOpen is cleared before Close, so OnClose does not try to
	/// close the drawer a second time. RefreshActionUsability returns early if the close has
	/// already cleared currentCard.
	/// </summary>
	private void CleanupOnActionListClose()
	{
		if (spawnedRetreatHeader)
		{
			spawnedRetreatHeader.gameObject.SetActive(value: false);
			spawnedRetreatHeader.transform.SetParent(base.transform);
		}


		if (!closedViaActionClick)
		{
			currentCard.positioner.GoToPreviousMover(false);
			attackScrollActiveSetter.Show();
		}

		isOverlayActionListOpen = false;
		if (closedViaActionClick && isOpen)
		{
			Close();
			closedViaActionClick = false;
		}

		RefreshActionUsability();
	}

	private void CloseAttackOverlay()
	{
		// Closes only when open, a card is shown and closes are not paused; before closing, it
		// switches back to the lower-resolution illustration.
		if (isOpen && currentCard != null && !pauseClose)
		{
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(currentCard.view.graphic.UseHighResIllustration(useHighRes: false));
			Close();
		} 
	}

	/// <summary>
	/// Restarts the height animation and shows the close hitbox. It then moves the card to the
	/// override mover or the default attack mover, stops the card's interactions, parents the
	/// overlay to the card at OverlayOffset, blocks the end turn button and hides the sidebar,
	/// before calling the base.
	/// </summary>
	protected override void OnOpen(BattleMenu PreviousMenu)
	{
		if (resizeMotionCoroutine != null)
		{
			StopAnimationCoroutine();
		}

		resizeMotionCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ExpandRegion());
		closeHitbox.SetActive(value: true);
		currentCard.positioner.SetMover((overrideAttackMover != null) ? overrideAttackMover : attackMover);
		currentCard.interactions.canInteract = false;
		AnchorToCard(currentCard);
		MatchManager.instance.MatchInfoSidebar.EndTurnButton.Block(blockingKey);
		MatchManager.instance.MatchInfoSidebar.SetVisibility(isVisible: false);
		base.OnOpen(PreviousMenu);
	}

	/// <summary>
	/// Re-applies the open-state UI when this menu becomes current again, without animating or
	/// re-anchoring.
	/// </summary>
	public override void OnReturn(BattleMenu PreviousMenu)
	{
		closeHitbox.SetActive(value: true);
		MatchManager.instance.MatchInfoSidebar.SetVisibility(isVisible: false);
		currentCard.interactions.canInteract = false;
		currentCard.view.suppressSelectionHighlight = true;
		attackHUD.SetupForCard(this, currentCard);
		attackScrollActiveSetter.Show();
	}

	/// <summary>
	/// Stops any running animation, closes the drawer if it is open, then starts a collapse that
	/// reparents the overlay only once the collapse finishes. It restores the card's interaction
	/// and highlights, and clears currentCard near the end, so later code in this method can no
	/// longer use it. The sidebar receives closedViaActionClick.
	/// </summary>
	public override void OnClose(BattleMenu NextMenu)
	{
		if (resizeMotionCoroutine != null)
		{
			StopAnimationCoroutine();
		}

		if (isOverlayActionListOpen)
		{
			ManagerSingleton<RainierManager>.instance.genericModalDrawer.CloseDrawer();
		}

		resizeMotionCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CollapseRegion(AnchorToClosedParent));
		closeHitbox.SetActive(value: false);
		base.OnClose(NextMenu);
		attackHUD.Hide();
		currentCard.interactions.canInteract = true;
		currentCard.view.suppressSelectionHighlight = false;
		if (!closedViaActionClick)
		{
			currentCard.positioner.GoToPreviousMover(isInstant: false);
			currentCard.positioner.QueueAnimation(cachedReEvaluateEvent);
		}

		attackScrollActiveSetter.Hide();
		backgroundCover?.Hide();
		currentCard = null;
		overrideAttackMover = null;
		MatchManager.instance.MatchInfoSidebar.EndTurnButton.Unblock(blockingKey);
		OnCloseOverlay?.Invoke();
		MatchManager.instance.MatchInfoSidebar.SetVisibility(isVisible: true, closedViaActionClick);
	}

	/// <summary>
	/// Hides the overlay's UI when another menu takes over. It keeps currentCard and the end turn
	/// block, so OnReturn can restore the open state.
	/// </summary>
	public override void OnLeave(BattleMenu NextMenu)
	{
		closeHitbox.SetActive(value: false);
		currentCard.view.suppressSelectionHighlight = false;
		attackHUD.Hide();
		attackScrollActiveSetter.Hide();
		MatchManager.instance.MatchInfoSidebar.SetVisibility(isVisible: true);
	}

	public void ToggleBackgroundHitbox(bool enableHitbox)
	{
		closeHitbox.SetActive(enableHitbox);
	}

	private void AnchorToCard(Card3D card)
	{
		// Parenting to the card keeps the overlay placed relative to the card, reset to
		// OverlayOffset with unit scale and no rotation.
		base.transform.SetParent(card.transform);
		base.transform.localPosition = OverlayOffset;
		base.transform.localScale = Vector3.one;
		base.transform.localRotation = Quaternion.identity;
	}

	private void AnchorToClosedParent()
	{
		base.transform.SetParent(parentWhileClosed);
	}

	/// <summary>
	/// Waits a frame, rebuilds the layout and waits again before measuring, so the target height
	/// includes the rows added this frame.
	/// </summary>
	private IEnumerator ExpandRegion()
	{
		float startHeight = expandingRegion.sizeDelta.y;
		yield return null;
		RebuildListLayout();
		yield return null;
		float targetHeight = CurrentTargetHeight();
		// The duration scales with the distance to travel. For example, with closed 0.3, max 800
		// and travel 400, travelFraction is about 0.5, so the open takes about half of maxOpenDuration.
		float travelFraction = Mathf.Abs(startHeight - targetHeight) / (maxWindowHeight - closedWindowHeight);
		float expandDuration = travelFraction * maxOpenDuration;
		// t advances by smoothDeltaTime after each frame, and the exact target height is set after
		// the loop. A zero duration skips the loop entirely.
		float t = 0.0f;
		while (t < expandDuration)
		{
			expandingRegion.SetSizeDeltaY(Mathf.Lerp(startHeight, targetHeight, openCurve.Evaluate(t / expandDuration)));
			yield return null;
			t += Time.smoothDeltaTime;
		}

		expandingRegion.SetSizeDeltaY(targetHeight);
		resizeMotionCoroutine = null;
	}

	private IEnumerator CollapseRegion(Action onCollapseComplete)
	{
		float startHeight = expandingRegion.sizeDelta.y;
		// Same scaling as the expand. For example, starting at 800 with a closed height of 0.3 and
		// a max of 800, travelFraction is 1, so the collapse takes the full maxCloseDuration.
		float travelFraction = Mathf.Abs(startHeight - closedWindowHeight) / (maxWindowHeight - closedWindowHeight);
		float collapseDuration = travelFraction * maxCloseDuration;
		float t = 0.0f;
		while (t < collapseDuration)
		{
			expandingRegion.SetSizeDeltaY(Mathf.Lerp(startHeight, closedWindowHeight, closeCurve.Evaluate(t / collapseDuration)));
			yield return null;
			t += Time.smoothDeltaTime;
		}

		expandingRegion.SetSizeDeltaY(closedWindowHeight);
		// The callback runs before resizeMotionCoroutine is cleared, so isAnimating is still true
		// while it runs.
		onCollapseComplete?.Invoke();
		resizeMotionCoroutine = null;
	}

	private float CurrentTargetHeight()
	{
		// The target is capped; for example, a preferred height of 1000 with a max of 800 gives
		// 800.
		return Mathf.Min(maxWindowHeight, listLayout.preferredHeight);
	}

	private void StopAnimationCoroutine()
	{
		if (resizeMotionCoroutine != null)
		{
			// Stopped through the same AnywhereCoroutine runner that started it.
			AnywhereCoroutine.Instance.unmanaged.StopCoroutine(resizeMotionCoroutine);
			resizeMotionCoroutine = null;
		}
	}

	/// <summary>
	/// This method and the three below forward straight to the attack HUD.
	/// </summary>
	public void FocusBuffs()
	{
		attackHUD.FocusBuffs();
	}

	public void FocusDebuffs()
	{
		attackHUD.FocusDebuffs();
	}

	public void SetBottomButtonStates(bool state)
	{
		attackHUD.SetBottomButtonStates(state);
	}

	public void FocusCloseButton()
	{
		attackHUD.FocusCloseButton();
	}
}
