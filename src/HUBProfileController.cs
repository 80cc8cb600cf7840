/*
 * Runs the avatar profile screen, where the player customizes an avatar and buys avatar items.
 * Initialize starts IE_InitializeProfile. That coroutine waits for the player inventory, then
 * SetupShopData builds the male and female catalogues from the compendium and the global pose
 * lists and spawns pooled grid views; phrase items and their list views come afterwards. Picking a
 * category runs RefreshItemMenu, which fills _currSortedItemData and points view i at entry i, so
 * _selectedItem and _lastSelectedOwnedItem index both. Tapping an owned item equips it; tapping an
 * unowned item previews it, and a second tap opens the purchase confirmation that leads to
 * AttemptPurchase.
 */
using Platform.Sdk.Models.Commerce;
using Rewired;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Analytics;
using SharedLogicUtils.source.Services.Query.Requests;
using SharedLogicUtils.source.Services.Query.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TMPro;
using LANNOLIX.AssetBundleSystem;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.UI;
using LANNOLIX.UI.Screens.ShopScreen;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Windows;

public class HUBProfileController : HUBScreenController, IElementSelector
{
	private AvatarBaseController _avatarController;

	/// <summary>
	/// Initialize replaces the serialized value with the view parts returned by AvatarManager.
	/// </summary>
	[SerializeField]
	private AvatarViewParts _avatarViewParts;

	/// <summary>
	/// Animator whose "StateID" integer receives the numeric CurrentAvatarUIState from
	/// SetItemsMenuWithUIState.
	/// </summary>
	[SerializeField]
	private Animator _itemsMenu;

	/// <summary>
	/// Parent of the pooled grid views for non-phrase categories. The attribute lets data
	/// serialized under the name "_content" load into this field.
	/// </summary>
	[FormerlySerializedAs("_content")]
	[SerializeField]
	private Transform _gridContent;

	/// <summary>
	/// Parent of the phrase list views. RefreshItemMenu keeps exactly one of this and _gridContent
	/// active.
	/// </summary>
	[SerializeField]
	private Transform _verticalListContent;

	[SerializeField]
	private ScrollRect _itemScrollController;

	[SerializeField]
	private GameObject _phraseCategoryPicker;

	[SerializeField]
	private SelectedPhraseDisplay _phraseDisplay;

	[SerializeField]
	private AvatarGroupObjectsController _avatarGroupObjectsController;

	[SerializeField]
	private GameObject _sortObject;

	private CurrentAvatarUIState _currentUIState;

	/// <summary>
	/// Last focal point chosen by SetCameraState. ToggleExpand moves back to it when the menu
	/// expands again.
	/// </summary>
	private CameraFocalPoints _currentFocalIndex;

	private Coroutine _currentPopulateCoroutine;

	private SCG_Blur _blurCameraComponent;

	private ScrollRect _itemScrollRect;

	private bool _itemMenuisOpen;

	/// <summary>
	/// OpenSortingPanel passes (int) of this value as the selected toggle, and SortTypeChanged
	/// casts the toggle index straight back. The enum's numeric values must therefore follow the
	/// option order "owned", "unowned".
	/// </summary>
	private SortType _currentSortType;

	[SerializeField]
	private LocText _categoryTitle;

	[HideInInspector]
	public bool _purchaseConfirmIsOpen;

	private int _itemsInSelectedCategory;

	/// <summary>
	/// Both click events are created once in ShowConfirmPurchasePopup and then reused, so each
	/// listener is attached only once.
	/// </summary>
	private Button.ButtonClickedEvent _purchaseConfirmEvt;

	private Button.ButtonClickedEvent _purchaseCancelEvt;

	/// <summary>
	/// Popup and drawer setup data are built on first use and cached for later confirmations.
	/// </summary>
	private ModalPopupSetupData _landscapePopupData;

	private ModalDrawerSetupData _portraitDrawerData;

	/// <summary>
	/// Index into both _currSortedItemData and the active view list, which share positions after
	/// RefreshItemMenu.
	/// </summary>
	private int _selectedItem;

	/// <summary>
	/// Index that declining or abandoning a purchase preview restores, so the avatar goes back to
	/// an owned item.
	/// </summary>
	private int _lastSelectedOwnedItem;

	/// <summary>
	/// Output of GetSortedCustomizationsForType for the open category. Every index-based lookup in
	/// this class reads from it.
	/// </summary>
	private List<AvatarCustomizationData> _currSortedItemData;

	[SerializeField]
	private GameObject _itemNameGO;

	private LocText _itemLocTextName;

	[SerializeField]
	private LocText _sortTitle;

	[HideInInspector]
	public AvatarCustomizationShopInventory _shopContents;

	[HideInInspector]
	public AvatarCustomizationShopInventory _shopContentsM;

	[HideInInspector]
	public AvatarCustomizationShopInventory _shopContentsF;

	/// <summary>
	/// Backing cache for _playerInventory. Leave it null until the manager exists.
	/// </summary>
	private AvatarCustomizationPlayerInventory playerInventory;

	[SerializeField]
	private TextAsset _avatarCustomizationShopContents;

	[SerializeField]
	private TextAsset _avatarCustomizationShopContentsF;

	[SerializeField]
	private ModalDrawerBuilder _modalDrawer;

	private bool _isInExpandedState;

	/// <summary>
	/// Also acts as a completion flag: IE_InitializeProfile polls until SetupShopData sets it back
	/// to null.
	/// </summary>
	private Coroutine _loadShopCoroutine;

	private Coroutine _loadingAvatarGenderCoroutine;

	private bool _isLoadingAvatarGender;

	/// <summary>
	/// True while an unowned item is being previewed. A second tap on that item in SelectItemByID
	/// opens the confirmation.
	/// </summary>
	private bool _purchaseAvailable;

	/// <summary>
	/// Records that SwapAvatarGender opened the popup overlay, so CloseSwapItems only closes an
	/// overlay this screen opened.
	/// </summary>
	private bool _currentlySwappingGender;

	/// <summary>
	/// Read once in Initialize and not refreshed if the aspect ratio changes later.
	/// </summary>
	private bool _isLandscape;

	[Header("Optional References")]
	[SerializeField]
	private GameObject _zoomInIcon;

	[SerializeField]
	private GameObject _zoomOutIcon;

	private List<Transform> _scrollRectList = new List<Transform>();

	/// <summary>
	/// -1 means no category is selected. LoadAvatarGender resets it to -1 so the next
	/// SelectCategory sees a change and updates the title.
	/// </summary>
	private int _selectedCategory = -1;

	/// <summary>
	/// SelectItemByID acts only when this matches _selectedCategory. ResetFromClose sets it to -1,
	/// which blocks item taps until a category is selected again.
	/// </summary>
	private int _openedCategory = -1;

	/// <summary>
	/// When false, UpdateVisibleItems hides unowned entries and SelectNextItem wraps over the owned
	/// count only.
	/// </summary>
	private bool _showUnowned = true;

	/// <summary>
	/// Maps a category to the localization ID of its title. Both catchphrase types share one title,
	/// and all three pose types share another.
	/// </summary>
	private Dictionary<SharedSDKUtils.AvatarCustomizationType, string> _categoryTitlesDict = new Dictionary<SharedSDKUtils.AvatarCustomizationType, string>();

	/// <summary>
	/// Pooled views for grid categories. They are reused across categories and gender swaps, and
	/// sized to the largest list.
	/// </summary>
	private List<CustomizationItem> _spawnedCustomizationItems = new List<CustomizationItem>();

	private List<CustomizationItem> _spawnedPhraseCustomizations = new List<CustomizationItem>();

	private int _visibleIDHash = Animator.StringToHash("Visible");

	private bool _canDrag = true;

	[SerializeField]
	private AnimationCurve autoScrollCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[SerializeField]
	private float autoScrollDuration = 0.25f;

	/// <summary>
	/// IDs treated as owned without asking the inventory. It is a list, so repeated Adds leave
	/// duplicates, and Contains is a linear scan.
	/// </summary>
	private List<string> _defaultOwned = new List<string>();

	private int _stateIDHash = Animator.StringToHash("StateID");

	protected override bool _showBottomHud
	{
		get
		{
			return false;
		}
	}

	protected override bool _showTopHud
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Looks the inventory up lazily. While the PlayerInventoryManager is missing it returns null
	/// without caching, so a later access tries again.
	/// </summary>
	private AvatarCustomizationPlayerInventory _playerInventory
	{
		get
		{
			return playerInventory ?? ((ManagerSingleton<PlayerInventoryManager>.instance != null) ? (playerInventory = ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations) : null);
		}
	}

	/// <summary>
	/// Same choice as GetCurrentItemList: phrase categories use the vertical list views, every
	/// other category uses the grid views.
	/// </summary>
	private List<CustomizationItem> activeList
	{
		get
		{
			if (IsPhraseCategory((SharedSDKUtils.AvatarCustomizationType)_selectedCategory))
			{
				return _spawnedPhraseCustomizations;
			}
			return _spawnedCustomizationItems;
		}
	}

	private Transform activeContentParent
	{
		get
		{
			if (IsPhraseCategory((SharedSDKUtils.AvatarCustomizationType)_selectedCategory))
			{
				return _verticalListContent;
			}
			return _gridContent;
		}
	}

	/// <summary>
	/// Stops the shop-loading coroutine through the same runner that started it. Unity only stops a
	/// coroutine from the object that started it.
	/// </summary>
	private void OnDestroy()
	{
		if (_loadShopCoroutine != null)
		{
			AnywhereCoroutine.Instance.unmanaged.StopCoroutine(_loadShopCoroutine);
			_loadShopCoroutine = null;
		}
	}

	/// <summary>
	/// Keeps catalogue order and splits the type's list by ownership. Because IsOwned also checks
	/// _defaultOwned, free defaults land on the owned side.
	/// </summary>
	public List<AvatarCustomizationData> GetSortedCustomizationsForTypeInternal(SharedSDKUtils.AvatarCustomizationType type, bool owned)
	{
		return _shopContents.GetListForType(type).FindAll((AvatarCustomizationData key) => IsOwned(key) == owned);
	}

	/// <summary>
	/// Owned sort puts owned entries first. Unowned sort puts unowned entries first, except that
	/// for the special categories the first owned entry stays in front. For example, owned [none,
	/// A] and unowned [B, C] give none, A, B, C under Owned sort, and none, B, C, A under Unowned
	/// sort for hair.
	/// </summary>
	public List<AvatarCustomizationData> GetSortedCustomizationsForType(SharedSDKUtils.AvatarCustomizationType type)
	{
		int ownedStartIndex = 0;
		List<AvatarCustomizationData> sorted = new List<AvatarCustomizationData>();
		List<AvatarCustomizationData> ownedItems = GetSortedCustomizationsForTypeInternal(type, true);
		List<AvatarCustomizationData> unownedItems = GetSortedCustomizationsForTypeInternal(type, false);
		if (_currentSortType == SortType.Owned)
		{
			for (int i = 0; i < ownedItems.Count; i++)
			{
				sorted.Add(ownedItems[i]);
			}
			for (int j = 0; j < unownedItems.Count; j++)
			{
				sorted.Add(unownedItems[j]);
			}
		}
		else
		{
			// The check uses _selectedCategory, not the type argument. It reads ownedItems[0], so
			// it needs at least one owned entry; IE_PopulateCustomizationData registers
			// default-owned "none" entries for hair, hat and glasses.
			if (IsCategorySpecialSortCondition((SharedSDKUtils.AvatarCustomizationType)_selectedCategory))
			{
				sorted.Add(ownedItems[0]);
				ownedStartIndex = 1;
			}
			for (int k = 0; k < unownedItems.Count; k++)
			{
				sorted.Add(unownedItems[k]);
			}
			for (int l = ownedStartIndex; l < ownedItems.Count; l++)
			{
				sorted.Add(ownedItems[l]);
			}
		}
		return sorted;
	}

	/// <summary>
	/// Needs a non-null _playerInventory. An item counts as owned if the inventory has it under its
	/// type or it is in _defaultOwned.
	/// </summary>
	public bool IsOwned(AvatarCustomizationData data)
	{
		return _playerInventory.IsOwned((int)data.GetCustomizationType(), data.ID) || IsDefaultOwned(data);
	}

	public bool IsDefaultOwned(AvatarCustomizationData data)
	{
		return _defaultOwned.Contains(data.ID);
	}

	public void AddToInternalDefaultOwned(string id)
	{
		_defaultOwned.Add(id);
	}

	/// <summary>
	/// Categories whose first owned entry is kept at the front when sorting unowned first.
	/// </summary>
	public bool IsCategorySpecialSortCondition(SharedSDKUtils.AvatarCustomizationType category)
	{
		return category == SharedSDKUtils.AvatarCustomizationType.Hair || category == SharedSDKUtils.AvatarCustomizationType.Glasses || category == SharedSDKUtils.AvatarCustomizationType.Hat;
	}

	/// <summary>
	/// These two categories show a vertical text list and the phrase display instead of the grid
	/// and the 3D item.
	/// </summary>
	public bool IsPhraseCategory(SharedSDKUtils.AvatarCustomizationType category)
	{
		return category == SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro || category == SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory;
	}

	protected override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Registers with AvatarManager and prepares titles and sorting before starting the async
	/// profile setup. base.Initialize runs last.
	/// </summary>
	public override void Initialize()
	{
		_isLandscape = GameManager.IsLandscapeAspectRatio();
		ManagerSingleton<AvatarManager>.instance.SetProfileController(this);
		InitializeCategoryTitles();
		InitializeSorting();
		_itemScrollController.scrollSensitivity = 50f;
		_blurCameraComponent = ManagerSingleton<OverlayManager>.instance._blurCameraComponent;
		_avatarViewParts = ManagerSingleton<AvatarManager>.instance.GetAvatarViewParts();
		if (_avatarViewParts)
		{
			ManagerSingleton<AvatarManager>.instance.ParentAvatars(_avatarViewParts.playerAvatarTransformHolder, _avatarViewParts.opponentAvatarTransformHolder);
		}
		ManagerSingleton<AvatarManager>.instance.LoadLighting(isPlayer: true, AvatarLighting.Profile);
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_InitializeProfile());
		base.Initialize();
	}

	/// <summary>
	/// The order matters. It waits for the inventory manager, then for inventory initialization
	/// (forced after five seconds), then sets gender-dependent state, builds the shop, and only
	/// then adds phrases. The phrase step sizes its views from _shopContents, which SetupShopData
	/// sets.
	/// </summary>
	public IEnumerator IE_InitializeProfile()
	{
		while (!ManagerSingleton<PlayerInventoryManager>.instance)
		{
			yield return null;
		}
		// Starts the five-second fallback once the manager exists, so the wait below cannot depend
		// on the inventory ever reporting initialized by itself.
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_ForceInitializationFlag());
		while (!_playerInventory.HasBeenInitialized())
		{
			yield return null;
		}
		_playerInventory.InitializeCurrentOutfit();
		bool isMale = _playerInventory.IsCurrentLookMale();
		if (_itemNameGO)
		{
			_itemLocTextName = _itemNameGO.GetComponentInChildren<LocText>();
		}
		SetPlatformOffset(isMale);
		_avatarGroupObjectsController.SetGender(isMale);
		_avatarGroupObjectsController.Initialize(this);
		ManagerSingleton<AvatarManager>.instance.SetGenderLoad(isMale);
		ManagerSingleton<AvatarManager>.instance.SetCurrentGender(isMale);
		if (_avatarViewParts)
		{
			_avatarViewParts.avatarCameraController.Initialize(ManagerSingleton<AvatarManager>.instance.GetPlayerRootRotationalTransform());
		}
		_loadShopCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SetupShopData(isMale));
		// SetupShopData clears _loadShopCoroutine as its last step, so this loop ends only after
		// the grid views are spawned.
		while (_loadShopCoroutine != null)
		{
			yield return null;
		}
		AssignPhraseShopContents();
	}

	/// <summary>
	/// After five seconds, marks the inventory initialized if it still is not.
	/// </summary>
	public IEnumerator IE_ForceInitializationFlag()
	{
		yield return new UnityEngine.WaitForSeconds(5f);
		if (!_playerInventory.HasBeenInitialized())
		{
			_playerInventory.ForceInitialized();
		}
	}

	public void InitializeCategoryTitles()
	{
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Face] = "avatar_face";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Eyes] = "avatar_eyes";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Hair] = "avatar_hair";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Hat] = "avatar_hats";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Torso] = "avatar_tops";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Legs] = "avatar_bottoms";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Shoes] = "avatar_shoes";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.StatePose] = "avatar_poses";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro] = "avatar_catchphrase";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory] = "avatar_catchphrase";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.EmotePose] = "avatar_poses";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.VictoryPose] = "avatar_poses";
		_categoryTitlesDict[SharedSDKUtils.AvatarCustomizationType.Glasses] = "avatar_glasses";
	}

	/// <summary>
	/// Hooks the sort button to OpenSortingPanel and labels it with the current sort.
	/// </summary>
	public void InitializeSorting()
	{
		if (_sortObject)
		{
			Button sortButton = _sortObject.GetComponent<Button>();
			if (sortButton)
			{
				sortButton.onClick.AddListener(OpenSortingPanel);
			}
			_sortTitle = _sortObject.GetComponentInChildren<LocText>();
			if (_sortTitle)
			{
				_sortTitle.SetTextByID(GetStringLocID(_currentSortType));
			}
		}
	}

	/// <summary>
	/// Opens a drawer with one toggle group. The chosen index goes to SortTypeChanged, and the
	/// builder is picked for the current orientation.
	/// </summary>
	public void OpenSortingPanel()
	{
		BottomButtonSetup bottomButtonSetup = new BottomButtonSetup(show: true, "global_close", close: true);
		AuxiliaryButtonSetup auxButtonSetup = new AuxiliaryButtonSetup(show: false);
		ModalDrawerSetupData drawerSetupData = new ModalDrawerSetupData("global_sortby", null, bottomButtonSetup, auxButtonSetup, ModalElementContainer.BlockerState.CLOSE);
		List<ModalDrawerOption.ModalOptionSetupData> optionDatas = new List<ModalDrawerOption.ModalOptionSetupData>
		{
			new ToggleGroupModalOption.ToggleGroupSetupData(new List<string>
			{
				"ui_filters_owned_avatar",
				"ui_filters_unowned_avatar"
			}, (int)_currentSortType, SortTypeChanged)
		};
		RainierManager instance = ManagerSingleton<RainierManager>.instance;
		ScreenOrientation orientation = ((!GameManager.IsLandscapeAspectRatio()) ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft);
		instance.GetModalBuilderForOrientation(orientation).SetupModalDrawer(drawerSetupData, optionDatas);
	}

	/// <summary>
	/// Any value besides the two listed falls back to the owned label.
	/// </summary>
	public string GetStringLocID(SortType sType)
	{
		switch (sType)
		{
		case SortType.Owned:
			return "ui_filters_owned_avatar";
		case SortType.Unowned:
			return "ui_filters_unowned_avatar";
		default:
			return "ui_filters_owned_avatar";
		}
	}

	/// <summary>
	/// Re-sorts and redraws the open category, then updates the button label.
	/// </summary>
	public void SortTypeChanged(int newType)
	{
		_currentSortType = (SortType)newType;
		RefreshItemMenu(_selectedCategory);
		_sortTitle.SetTextByID(GetStringLocID(_currentSortType));
	}

	public void SetPlatformOffset(bool isMale)
	{
		ManagerSingleton<AvatarManager>.instance.SetPlatformOffset(isMale);
	}

	/// <summary>
	/// Only closes the overlay if SwapAvatarGender opened it.
	/// </summary>
	public void CloseSwapItems()
	{
		if (_currentlySwappingGender)
		{
			ManagerSingleton<OverlayManager>.instance.CloseOverlay();
			_currentlySwappingGender = false;
		}
	}

	/// <summary>
	/// Treats the avatar as male while the inventory is unavailable.
	/// </summary>
	public bool IsCurrentGenderMale()
	{
		if (_playerInventory != null)
		{
			return _playerInventory.IsCurrentLookMale();
		}
		return true;
	}

	/// <summary>
	/// Shows the popup overlay for the swap. CloseSwapItems is what closes it later.
	/// </summary>
	public void SwapAvatarGender()
	{
		ManagerSingleton<OverlayManager>.instance.popupOverlay.Activate();
		_currentlySwappingGender = true;
		LoadAvatarGender();
	}

	public void LoadAvatarGender()
	{
		// Reads the current look before switching. The target look is its opposite, passed as
		// !isMale.
		bool isMale = _playerInventory.IsCurrentLookMale();
		_avatarGroupObjectsController.SetGender(!isMale);
		ManagerSingleton<AvatarManager>.instance.SetCurrentGender(isMale);
		_selectedCategory = -1;
		if (_loadingAvatarGenderCoroutine != null)
		{
			StopCoroutine(_loadingAvatarGenderCoroutine);
		}
		_loadingAvatarGenderCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_LoadAvatarGender(!isMale));
	}

	/// <summary>
	/// mLoaded true requests the male look. The request is polled each frame. If the task faults,
	/// the coroutine stops with the catalogue unchanged and _loadingAvatarGenderCoroutine left set.
	/// On success, the catalogue, platform offset, outfit and avatar model switch to the new
	/// gender.
	/// </summary>
	public IEnumerator IE_LoadAvatarGender(bool mLoaded)
	{
		SharedSDKUtils.AvatarLookType type = ((!mLoaded) ? SharedSDKUtils.AvatarLookType.Female : SharedSDKUtils.AvatarLookType.Male);
		Task task = RainierClientSDK.Inventory.InventoryService.SetLookAsync(type, OnInventoryServiceError);
		while (!task.IsCompleted)
		{
			yield return null;
		}
		if (task.IsFaulted)
		{
			yield break;
		}
		SwapGenderShopData(mLoaded);
		SetPlatformOffset(mLoaded);
		_playerInventory.UpdateOutfit();
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ManagerSingleton<AvatarManager>.instance.LoadPlayerAvatar());
		_avatarGroupObjectsController.InitializeFromGenderSwap();
		_loadingAvatarGenderCoroutine = null;
	}

	public override void OnActivate(HUBGroupController prevGroup)
	{
		InternalActivation();
		base.OnActivate(prevGroup);
	}

	/// <summary>
	/// Snaps the camera to the overview and reapplies the saved outfit. SetState(-1) then collapses
	/// the item menu.
	/// </summary>
	public void InternalActivation()
	{
		if (_avatarViewParts)
		{
			_avatarViewParts.avatarCameraController.Activate();
			_avatarViewParts.avatarCameraController.ResetCharacterOrientation(snap: true);
			_avatarViewParts.avatarCameraController.MoveToFocalPoint(CameraFocalPoints.Overview, snap: true);
			_avatarViewParts.SetDisplayItems(turnOn: true);
		}
		_playerInventory.InitializeCurrentOutfit();
		SetState(-1);
	}

	public override void OnDeactivate(HUBGroupController nextGroup)
	{
		InternalDeactivation();
		base.OnDeactivate(nextGroup);
	}

	/// <summary>
	/// Saves hair and glasses colours, reverts any unpurchased preview, resets AvatarManager's
	/// profile items and then saves. The revert comes before the save, so a previewed item is not
	/// saved as equipped.
	/// </summary>
	public void InternalDeactivation()
	{
		_avatarGroupObjectsController.SaveHairAndGlassesColorIfChanged();
		ResetFromClose();
		ManagerSingleton<AvatarManager>.instance.ResetProfileItemsForClose();
		SaveCustomizations();
		if (_avatarViewParts)
		{
			_avatarViewParts.SetDisplayItems(turnOn: false);
			_avatarViewParts.avatarCameraController.DeActivate();
		}
		SetCurrentAvatarStateAndItemsMenu(CurrentAvatarUIState.Closed);
		_phraseDisplay.Hide();
	}

	public void DeactivatePhrase()
	{
		_phraseDisplay.Hide();
	}

	/// <summary>
	/// Adds one catalogue entry per item set, sorted by the first substring that matches in this
	/// if-chain, so branch order matters. IDs that match nothing are skipped.
	/// </summary>
	public void AssignCustomizationData(ItemSet set)
	{
		CurrencyType costType = CurrencyType.Invalid;
		int cost = 0;
		// With both costs zero, currency is Invalid and cost is 0. Otherwise soft <= hard picks
		// Hard: soft 0 and hard 50 give Hard 50; soft 100 and hard 0 give Soft 100; soft 100 and
		// hard 50 give Soft 100; equal non-zero costs give Hard.
		if (set.costs.soft != 0 || set.costs.hard != 0)
		{
			costType = ((set.costs.soft <= set.costs.hard) ? CurrencyType.Hard : CurrencyType.Soft);
			cost = ((costType == CurrencyType.Soft) ? set.costs.soft : set.costs.hard);
		}
		// Avatar sets become face entries only when the part after the first '-' is "002". For
		// example, "<base>-002" adds a default-owned face "<base>-001" and returns. Other avatar
		// IDs add nothing. Both lookups here need at least one '-' in the ID.
		if (set.itemSetId.Contains("avatar_m"))
		{
			string[] idParts = set.itemSetId.Split('-');
			if (idParts[1] == "002")
			{
				string faceId = idParts[0] + "-001";
				_shopContentsM.customizationsByType[SharedSDKUtils.AvatarCustomizationType.Face].Add(new AvatarCustomizationData(faceId, SharedSDKUtils.AvatarCustomizationType.Face, cost, set.nameLocId, faceId, costType));
				AddToInternalDefaultOwned(faceId);
				return;
			}
		}
		else if (set.itemSetId.Contains("avatar_f"))
		{
			string[] idParts = set.itemSetId.Split('-');
			if (idParts[1] == "002")
			{
				string faceId = idParts[0] + "-001";
				_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Face).Add(new AvatarCustomizationData(faceId, SharedSDKUtils.AvatarCustomizationType.Face, cost, set.nameLocId, faceId, costType));
				AddToInternalDefaultOwned(faceId);
				return;
			}
		}
		else if (set.itemSetId.Contains("hair_m"))
		{
			// Every hair item is registered as default-owned.
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Hair).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Hair, cost, set.nameLocId, set.itemSetId, costType));
			AddToInternalDefaultOwned(set.itemSetId);
		}
		else if (set.itemSetId.Contains("hair_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Hair).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Hair, cost, set.nameLocId, set.itemSetId, costType));
			AddToInternalDefaultOwned(set.itemSetId);
		}
		else if (set.itemSetId.Contains("glasses_m"))
		{
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Glasses).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Glasses, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("glasses_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Glasses).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Glasses, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("hat_m"))
		{
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Hat).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Hat, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("hat_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Hat).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Hat, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("upper_m"))
		{
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Torso).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Torso, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("upper_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Torso).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Torso, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("lower_m"))
		{
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Legs).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Legs, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("lower_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Legs).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Legs, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("shoe_m"))
		{
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.Shoes).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Shoes, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("shoe_f"))
		{
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.Shoes).Add(new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.Shoes, cost, set.nameLocId, set.itemSetId, costType));
		}
		else if (set.itemSetId.Contains("catchphrase_intro"))
		{
			// Catchphrases take their asset name from set.assetId, not from the ID. The same
			// object goes into both the male and the female list.
			AvatarCustomizationData item = new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro, cost, set.nameLocId, set.assetId, costType);
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro).Add(item);
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro).Add(item);
		}
		else if (set.itemSetId.Contains("catchphrase_victory"))
		{
			AvatarCustomizationData item = new AvatarCustomizationData(set.itemSetId, SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory, cost, set.nameLocId, set.assetId, costType);
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory).Add(item);
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory).Add(item);
		}
	}

	/// <summary>
	/// Adds every global intro and victory pose to both genders as a free entry with Invalid
	/// currency, each as its own object, and marks each as default-owned.
	/// </summary>
	public void AssignPoseCustomizationData()
	{
		for (int i = 0; i < AvatarManager._animationsIntroGlobalList.Count; i++)
		{
			string introPoseId = AvatarManager._animationsIntroGlobalList[i];
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.EmotePose).Add(new AvatarCustomizationData(introPoseId, SharedSDKUtils.AvatarCustomizationType.EmotePose, 0, "Item Desc", introPoseId, CurrencyType.Invalid));
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.EmotePose).Add(new AvatarCustomizationData(introPoseId, SharedSDKUtils.AvatarCustomizationType.EmotePose, 0, "Item Desc", introPoseId, CurrencyType.Invalid));
			AddToInternalDefaultOwned(introPoseId);
		}
		for (int j = 0; j < AvatarManager._animationsVictoryGlobalList.Count; j++)
		{
			string victoryPoseId = AvatarManager._animationsVictoryGlobalList[j];
			_shopContentsM.GetListForType(SharedSDKUtils.AvatarCustomizationType.VictoryPose).Add(new AvatarCustomizationData(victoryPoseId, SharedSDKUtils.AvatarCustomizationType.VictoryPose, 0, "Item Desc", victoryPoseId, CurrencyType.Invalid));
			_shopContentsF.GetListForType(SharedSDKUtils.AvatarCustomizationType.VictoryPose).Add(new AvatarCustomizationData(victoryPoseId, SharedSDKUtils.AvatarCustomizationType.VictoryPose, 0, "Item Desc", victoryPoseId, CurrencyType.Invalid));
			AddToInternalDefaultOwned(victoryPoseId);
		}
	}

	/// <summary>
	/// Builds a zero-cost set, so AssignCustomizationData files it with Invalid currency. The
	/// category comes from the substring match on id. The ID is then marked owned even for branches
	/// that do not do so themselves, such as hats and glasses.
	/// </summary>
	public void AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType aType, string id, string desc, string itemName)
	{
		ItemSet set = default(ItemSet);
		set.costs = default(ItemCost);
		set.costs.hard = 0;
		set.costs.soft = 0;
		set.descriptionLocId = desc;
		set.nameLocId = itemName;
		set.itemSetId = id;
		AssignCustomizationData(set);
		AddToInternalDefaultOwned(id);
	}

	/// <summary>
	/// Both costs equal data.Cost, so a non-zero cost becomes Hard. The asset name is carried over
	/// as both the description and the asset ID.
	/// </summary>
	public void AssignPhraseItemSet(AvatarCustomizationData data)
	{
		ItemSet set = default(ItemSet);
		set.costs = default(ItemCost);
		set.costs.hard = data.Cost;
		set.costs.soft = data.Cost;
		set.descriptionLocId = data.AssetName;
		set.itemSetId = data.ID;
		set.assetId = data.AssetName;
		AssignCustomizationData(set);
		AddToInternalDefaultOwned(data.ID);
	}

	/// <summary>
	/// If the compendium is missing, nothing is added, not even the defaults. The "none" defaults
	/// are added first so they lead their lists. Compendium sets ending in "none" are skipped so
	/// those entries are not added twice.
	/// </summary>
	public IEnumerator IE_PopulateCustomizationData()
	{
		RainierClientSDK.Inventory.InventoryService.compendiumLoader.TryGetCompendium("avatar-compendium_0.0", out var compendium);
		if (compendium == null)
		{
			yield break;
		}
		int reliefCounter = 0;
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Hair, "hair_m_none", "Bald Male", "Bald Male");
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Hair, "hair_f_none", "Bald Female", "Bald Female");
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Hat, "hat_m_none", "No Hat", "No Hat");
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Hat, "hat_f_none", "No Hat", "No Hat");
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Glasses, "glasses_m_none", "No Glasses", "No Glasses");
		AssignDefaultOwned(SharedSDKUtils.AvatarCustomizationType.Glasses, "glasses_f_none", "No Glasses", "No Glasses");
		foreach (KeyValuePair<string, string> item in compendium.ToClientServiceDictionary())
		{
			if (ManagerSingleton<ItemSetDatabaseManager>.instance.ItemSets.TryGetValue(item.Key, out var itemSet) && !itemSet.itemSetId.EndsWith("none"))
			{
				AssignCustomizationData(itemSet);
			}
			// Yields once every 21 entries: the 21st entry makes the count 21, which is over 20,
			// so the count resets and one frame passes.
			int entriesSinceYield = reliefCounter + 1;
			reliefCounter = entriesSinceYield;
			if (entriesSinceYield > 20)
			{
				reliefCounter = 0;
				yield return null;
			}
		}
		SaveCustomizations();
		yield return null;
	}

	/// <summary>
	/// Loads the bundle, reads the named text asset, and appends each non-empty line with every
	/// "-t" removed. The list stays unchanged if the bundle or the asset is missing.
	/// </summary>
	public IEnumerator IE_LoadAndPopulateTextAssetList(string id, string assetID, List<string> list)
	{
		yield return AssetBundleManager.instance.LoadAssetBundle(new AssetBundleManager.LoadParams
		{
			bundleKey = id,
			bundleName = id,
			keepAlive = false
		});
		AssetBundle loadedAssetBundle = AssetBundleManager.instance.GetLoadedAssetBundle(id, null);
		if (loadedAssetBundle != null)
		{
			TextAsset textAsset = loadedAssetBundle.LoadAsset<TextAsset>(assetID);
			if (textAsset)
			{
				List<string> lines = new List<string>(textAsset.text.Split('\n'));
				for (int i = 0; i < lines.Count; i++)
				{
					if (!string.IsNullOrEmpty(lines[i]))
					{
						string item = lines[i].Replace("-t", "");
						list.Add(item);
					}
				}
			}
		}
	}

	/// <summary>
	/// Populates both catalogues, adds poses, selects the gender's catalogue, and rebuilds the grid
	/// views. Clearing _loadShopCoroutine at the end is the signal IE_InitializeProfile waits for.
	/// </summary>
	private IEnumerator SetupShopData(bool useMale)
	{
		yield return IE_PopulateCustomizationData();
		AssignPoseCustomizationData();
		_shopContents = GetShopContents(useMale);
		if (_shopContents != null && _shopContents.customizationsByType != null)
		{
			RemoveAllItemsInLists();
			SpawnGridItems();
			if (_verticalListContent && _verticalListContent.gameObject)
			{
				_verticalListContent.gameObject.SetActive(value: false);
			}
		}
		_loadShopCoroutine = null;
	}

	/// <summary>
	/// Reuses the already populated catalogues. Only grid views are respawned; the phrase views
	/// stay, since RemoveAllItemsInLists leaves them alone.
	/// </summary>
	private void SwapGenderShopData(bool useMale)
	{
		_shopContents = GetShopContents(useMale);
		if (_shopContents != null && _shopContents.customizationsByType != null)
		{
			RemoveAllItemsInLists();
			SpawnGridItems();
			_verticalListContent.gameObject.SetActive(value: false);
		}
		_loadShopCoroutine = null;
	}

	/// <summary>
	/// Phrase entries are added to both genders after the shop is set up. SpawnListItems then sizes
	/// its views from the current _shopContents, which already includes them.
	/// </summary>
	private void AssignPhraseShopContents()
	{
		for (int i = 0; i < AvatarManager._catchphraseIntroGlobalList.Count; i++)
		{
			string introPhraseId = AvatarManager._catchphraseIntroGlobalList[i];
			AssignPhraseItemSet(new AvatarCustomizationData(introPhraseId, SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro, 0, "", introPhraseId, CurrencyType.Invalid));
		}
		for (int j = 0; j < AvatarManager._catchphraseVictoryGlobalList.Count; j++)
		{
			string victoryPhraseId = AvatarManager._catchphraseVictoryGlobalList[j];
			AssignPhraseItemSet(new AvatarCustomizationData(victoryPhraseId, SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory, 0, "", victoryPhraseId, CurrencyType.Invalid));
		}
		SpawnListItems();
		_verticalListContent.gameObject.SetActive(value: false);
	}

	public AvatarCustomizationShopInventory GetShopContents(bool isMale)
	{
		if (isMale)
		{
			return _shopContentsM;
		}
		return _shopContentsF;
	}

	/// <summary>
	/// Categories 10 and 12 reset the avatar orientation. SelectItemByID also lets these two be
	/// reselected.
	/// </summary>
	public void CheckCameraReset(int category)
	{
		if (category == 10 || category == 12)
		{
			_avatarViewParts.avatarCameraController.ResetCharacterOrientation();
		}
	}

	/// <summary>
	/// The title changes only when the category changes, but the menu always refreshes.
	/// _openedCategory is set last, which lets SelectItemByID accept taps.
	/// </summary>
	public void SelectCategory(int category)
	{
		CheckCameraReset(category);
		if (_selectedCategory != category)
		{
			_itemMenuisOpen = true;
			_categoryTitle.SetTextByID(GetCategoryID(category));
			_selectedCategory = category;
		}
		RefreshItemMenu(category);
		_openedCategory = category;
	}

	/// <summary>
	/// Categories 0 and 2 never show the item name label.
	/// </summary>
	public bool IsValidItemNameCategory(int category)
	{
		if (category == 0)
		{
			return false;
		}
		if (category == 2)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for a category not registered in
	/// InitializeCategoryTitles.
	/// </summary>
	public string GetCategoryID(int category)
	{
		return _categoryTitlesDict[(SharedSDKUtils.AvatarCustomizationType)category];
	}

	/// <summary>
	/// Stops coroutines started on this component, resets both scroll positions, re-sorts, and
	/// binds view i to entry i. It then selects the equipped item and shows either the phrase
	/// display or the item name. It relies on the active view list being at least as long as the
	/// sorted data, which SpawnGridItems and SpawnListItems size for.
	/// </summary>
	private void RefreshItemMenu(int category)
	{
		bool isPhrase = IsPhraseCategory((SharedSDKUtils.AvatarCustomizationType)category);
		StopAllCoroutines();
		_gridContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		_verticalListContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		_currSortedItemData = GetSortedCustomizationsForType((SharedSDKUtils.AvatarCustomizationType)category);
		List<CustomizationItem> items = activeList;
		_gridContent.gameObject.SetActive(!isPhrase);
		_verticalListContent.gameObject.SetActive(isPhrase);
		_itemScrollController.content = (RectTransform)activeContentParent;
		int i;
		for (i = 0; i < _currSortedItemData.Count; i++)
		{
			CustomizationItem customizationItem = items[i];
			customizationItem.Setup(_currSortedItemData[i].ID, i);
			customizationItem.SetOwned(IsOwned(_currSortedItemData[i]));
			customizationItem.SetSelection(isSelected: false);
		}
		// Views past the data count are deactivated. UpdateVisibleItems then hides unowned entries
		// if they are filtered out.
		for (; i < items.Count; i++)
		{
			items[i].gameObject.SetActive(false);
		}
		UpdateVisibleItems(items, _currSortedItemData.Count);
		_selectedItem = GetIndexForEquippedCustOfCurrentType();
		_lastSelectedOwnedItem = _selectedItem;
		CustomizationItem selectedItemView = GetCurrentItemList()[_selectedItem];
		selectedItemView.SetSelection(isSelected: true);
		if (isPhrase)
		{
			_itemNameGO.SetActive(false);
			_phraseDisplay.gameObject.SetActive(true);
			_phraseDisplay.Show(_currSortedItemData[_selectedItem].ID);
			// Runs on the unmanaged runner, so the StopAllCoroutines call at the top of a later
			// refresh does not stop it.
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SmoothSnapToTarget(selectedItemView.RectTransform));
		}
		else
		{
			_phraseDisplay.Hide();
			// IDs containing "none" and categories 0 and 2 hide the name label.
			if (_currSortedItemData[_selectedItem].ID.Contains("none") || !IsValidItemNameCategory(category))
			{
				_itemNameGO.SetActive(false);
			}
			else
			{
				_itemNameGO.SetActive(true);
				_itemLocTextName.SetTextByID(_currSortedItemData[_selectedItem].ID);
			}
		}
	}

	/// <summary>
	/// Finds the sorted index of the equipped item. Phrases match by ID, everything else by
	/// AssetName, and the first entry is the fallback.
	/// </summary>
	private int GetIndexForEquippedCustOfCurrentType()
	{
		SharedSDKUtils.AvatarCustomizationType avatarCustomizationType = (SharedSDKUtils.AvatarCustomizationType)_selectedCategory;
		string equippedId = ManagerSingleton<AvatarManager>.instance.GetPlayerAvatarEquippedItem(avatarCustomizationType);
		bool isPhrase = IsPhraseCategory(avatarCustomizationType);
		// While a hat is equipped (its ID lacks "none"), hair is matched against the hair ID that
		// AvatarManager holds for the removed hat.
		if (avatarCustomizationType == SharedSDKUtils.AvatarCustomizationType.Hair && !ManagerSingleton<AvatarManager>.instance.GetPlayerAvatarEquippedItem(SharedSDKUtils.AvatarCustomizationType.Hat).Contains("none"))
		{
			equippedId = ManagerSingleton<AvatarManager>.instance.GetHairIDForRemovedHat();
		}
		if (avatarCustomizationType == SharedSDKUtils.AvatarCustomizationType.Face)
		{
			// Faces are stored as "<base>-001" in the catalogue, so any equipped variant maps
			// there. For example, "x-003" becomes "x-001".
			equippedId = equippedId.Split('-')[0] + "-001";
		}
		int index;
		for (index = 0; index < _currSortedItemData.Count; index++)
		{
			if (isPhrase && string.Compare(_currSortedItemData[index].ID, equippedId) == 0)
			{
				return index;
			}
			if (!isPhrase && string.Compare(_currSortedItemData[index].AssetName, equippedId) == 0)
			{
				return index;
			}
		}
		return 0;
	}

	public void ToggleUnowned()
	{
		_showUnowned = !_showUnowned;
		UpdateVisibleItems(activeList, _currSortedItemData.Count);
	}

	/// <summary>
	/// If an unowned item is being previewed, clears its selection and buy icon and reloads the
	/// last owned item. Clearing _openedCategory then blocks item taps until SelectCategory runs
	/// again.
	/// </summary>
	public void ResetFromClose()
	{
		if (_purchaseAvailable)
		{
			_purchaseAvailable = false;
			GetCurrentItemList()[_selectedItem].SetSelection(isSelected: false);
			GetCurrentItemList()[_selectedItem].SetBuyIcon(setIcon: false);
			SetSelectedItem(_lastSelectedOwnedItem, preview: true);
		}
		_openedCategory = -1;
	}

	/// <summary>
	/// A tap on a new index either equips an owned item and records it in the inventory, or
	/// previews an unowned one with a buy icon. A tap on the current index reapplies the item in
	/// categories 10 and 12, or opens the purchase confirmation when a preview is pending.
	/// </summary>
	public void SelectItemByID(int idx, bool forceFocusedSelection = true)
	{
		if (_selectedCategory != _openedCategory)
		{
			return;
		}
		if (_selectedItem != idx)
		{
			GetCurrentItemList()[_selectedItem].SetSelection(isSelected: false);
			GetCurrentItemList()[_selectedItem].SetBuyIcon(setIcon: false);
			if (IsOwned(_currSortedItemData[idx]))
			{
				string itemId = _currSortedItemData[idx].ID;
				SetSelectedItem(idx);
				_purchaseAvailable = false;
				_lastSelectedOwnedItem = idx;
				// The inventory stores every "none" variant as plain "none".
				if (itemId.Contains("none"))
				{
					itemId = "none";
				}
				_playerInventory.AddToInventory((int)_currSortedItemData[idx].GetCustomizationType(), itemId);
			}
			else
			{
				GetCurrentItemList()[_selectedItem].SetBuyIcon(setIcon: false);
				_purchaseAvailable = true;
				SetSelectedItem(idx, preview: true);
				GetCurrentItemList()[idx].SetBuyIcon(setIcon: true);
			}
		}
		else if (_selectedCategory == 10 || _selectedCategory == 12)
		{
			SetSelectedItem(idx);
			_purchaseAvailable = false;
			_lastSelectedOwnedItem = idx;
		}
		else if (_purchaseAvailable)
		{
			_purchaseAvailable = false;
			// In portrait the drawer collapses before the confirmation opens. PurchaseDrawerClosed
			// expands it again.
			if (!_isLandscape)
			{
				ToggleExpandNoCamera(closedState: true);
			}
			ShowConfirmPurchasePopup();
		}
	}

	/// <summary>
	/// Forces the blur bypass while the confirmation is open. Landscape uses a popup with Cancel
	/// and Purchase buttons; portrait uses the drawer with a Cancel button and a Purchase option.
	/// Cost and currency are read from the selected view, not from the catalogue entry.
	/// </summary>
	public void ShowConfirmPurchasePopup()
	{
		if (!_blurCameraComponent)
		{
			_blurCameraComponent = ManagerSingleton<OverlayManager>.instance._blurCameraComponent;
		}
		if (_blurCameraComponent)
		{
			_blurCameraComponent._forceBlurBypass = true;
		}
		_purchaseConfirmIsOpen = true;
		if (_purchaseCancelEvt == null)
		{
			_purchaseCancelEvt = new Button.ButtonClickedEvent();
			_purchaseCancelEvt.AddListener(DeclinePurchase);
		}
		if (_purchaseConfirmEvt == null)
		{
			_purchaseConfirmEvt = new Button.ButtonClickedEvent();
			_purchaseConfirmEvt.AddListener(AttemptPurchase);
		}
		if (GameManager.IsLandscapeAspectRatio())
		{
			if (_landscapePopupData == null)
			{
				List<BottomButtonSetup> buttonData = new List<BottomButtonSetup>
				{
					new BottomButtonSetup(show: true, "global_cancel", close: true, _purchaseCancelEvt),
					new BottomButtonSetup(show: true, "global_purchase", close: true, _purchaseConfirmEvt)
				};
				AuxiliaryButtonSetup auxButtonSetup = new AuxiliaryButtonSetup(show: false);
				_landscapePopupData = new ModalPopupSetupData("global_confirm_purchase_question", null, buttonData, auxButtonSetup, ModalElementContainer.BlockerState.BLOCK, CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
			}
			ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(_landscapePopupData, new List<ModalDrawerOption.ModalOptionSetupData>
			{
				new PurchaseCostModalOption.PurchaseCostSetupData(GetSelectedItemID(), GetSelectedItemCost(), GetSelectedItemCostType())
			});
			return;
		}
		if (_portraitDrawerData == null)
		{
			BottomButtonSetup bottomButtonSetup = new BottomButtonSetup(show: true, "global_cancel", close: true, _purchaseCancelEvt);
			AuxiliaryButtonSetup auxButtonSetup = new AuxiliaryButtonSetup(show: false);
			_portraitDrawerData = new ModalDrawerSetupData("global_confirm_purchase", null, bottomButtonSetup, auxButtonSetup, ModalElementContainer.BlockerState.BLOCK);
		}
		ManagerSingleton<RainierManager>.instance.genericModalDrawer.UpdateModalDrawer(_portraitDrawerData, new List<ModalDrawerOption.ModalOptionSetupData>
		{
			new PurchaseCostModalOption.PurchaseCostSetupData(GetSelectedItemID(), GetSelectedItemCost(), GetSelectedItemCostType()),
			new SimpleButtonModalOption.SimpleButtonSetupData("global_purchase", _purchaseConfirmEvt, true)
		});
	}

	/// <summary>
	/// Undoes what ShowConfirmPurchasePopup and the portrait collapse set up.
	/// </summary>
	private void PurchaseDrawerClosed()
	{
		_purchaseConfirmIsOpen = false;
		if (_blurCameraComponent)
		{
			_blurCameraComponent._forceBlurBypass = false;
		}
		if (!_isLandscape)
		{
			ToggleExpandNoCamera(closedState: false);
		}
	}

	/// <summary>
	/// Buys one unit of the selected ID. Analytics calls are queued on the main-thread dispatcher
	/// because they run from async callbacks. On Ok, the item becomes owned and equipped, the
	/// outfit is saved, and the menu refreshes. Every other status closes the pending overlay,
	/// shows an error, and reverts to the last owned item.
	/// </summary>
	private async void AttemptPurchase()
	{
		Dictionary<string, int> purchases = new Dictionary<string, int>
		{
			{
				_currSortedItemData[_selectedItem].ID,
				1
			}
		};
		if (_blurCameraComponent)
		{
			_blurCameraComponent._forceBlurBypass = false;
		}
		ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay);
		ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("ui_purchasing");
		await Task.Delay(30);
		UnityMainThreadDispatcher.Instance()?.Enqueue(delegate
		{
			ShopPageUtils.SendPurchaseStartInsight(purchases.First().Key, "Profile");
		});
		RainierPurchaseShopOfferingsResponse rainierPurchaseShopOfferingsResponse = await RainierClientSDK.source.Commerce.Commerce.PurchaseAsync(purchases, ActionGroupType.Avatar, delegate(ErrorResponse response)
		{
			UnityMainThreadDispatcher.Instance()?.Enqueue(delegate
			{
				ShopPageUtils.SendPurchaseErrorInsight(purchases.First().Key, "Profile", response.ToString());
			});
		});
		// If the status string does not parse, result keeps the enum's default value.
		Enum.TryParse<global::Platform.Sdk.Models.Commerce.PurchaseStatus>(rainierPurchaseShopOfferingsResponse.purchaseStatus, out var result);
		switch (result)
		{
		case global::Platform.Sdk.Models.Commerce.PurchaseStatus.Ok:
		{
			ManagerSingleton<OverlayManager>.instance.pendingPopupOverlay.SetDisplayText("purchase_success");
			UnityMainThreadDispatcher.Instance()?.Enqueue(delegate
			{
				ShopPageUtils.SendPurchaseSuccessInsight(purchases.First().Key, "Profile");
			});
			string text = _currSortedItemData[_selectedItem].ID;
			SetSelectedItemIcons();
			_lastSelectedOwnedItem = _selectedItem;
			if (text.Contains("none"))
			{
				text = "none";
			}
			_playerInventory.AddToOwned(text);
			_playerInventory.AddToInventory(_selectedCategory, text);
			// Captured before saving, so the wait below counts the save time toward the 1000
			// passed to MsLeftToWait before the overlay closes.
			float timeBeforeSave = UnityEngine.Time.realtimeSinceStartup;
			await _playerInventory.SaveOutfitsToServiceAsync();
			_playerInventory.GetUpdatedOwnedCustomizations();
			AssignSelectionToInventory();
			RefreshItemMenu(_selectedCategory);
			if (_blurCameraComponent)
			{
				_blurCameraComponent._forceBlurBypass = false;
			}
			PurchaseDrawerClosed();
			await ShopPageUtils.MsLeftToWait(1000, timeBeforeSave);
			ManagerSingleton<OverlayManager>.instance.CloseOverlay();
			break;
		}
		case global::Platform.Sdk.Models.Commerce.PurchaseStatus.Declined:
			ManagerSingleton<OverlayManager>.instance.CloseOverlay();
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat("shop_purchaserequesetdenied", rainierPurchaseShopOfferingsResponse.error, rainierPurchaseShopOfferingsResponse.message);
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocText("shop_tryagainlater");
			ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
			DeclinePurchase();
			break;
		case global::Platform.Sdk.Models.Commerce.PurchaseStatus.PriceChanged:
		{
			ManagerSingleton<OverlayManager>.instance.CloseOverlay();
			ShopPageUtils.GetShopPageErrorText(rainierPurchaseShopOfferingsResponse, out var errorText2, out var nameID2, out var useAction2);
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(errorText2, nameID2);
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(useAction2);
			ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
			DeclinePurchase();
			break;
		}
		default:
		{
			ManagerSingleton<OverlayManager>.instance.CloseOverlay();
			ShopPageUtils.GetShopPageErrorText(rainierPurchaseShopOfferingsResponse, out var errorText, out var nameID, out var useAction);
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetErrorLocTextFormat(errorText, nameID);
			ManagerSingleton<OverlayManager>.instance.errorOverlay.SetUserActionLocTextDirect(useAction);
			ManagerSingleton<OverlayManager>.instance.OpenOverlay(ManagerSingleton<OverlayManager>.instance.errorOverlay);
			DeclinePurchase();
			break;
		}
		}
	}

	private string GetSelectedItemID()
	{
		return _currSortedItemData[_selectedItem].ID;
	}

	private int GetSelectedItemCost()
	{
		return GetCurrentItemList()[_selectedItem].itemCost;
	}

	private CurrencyType GetSelectedItemCostType()
	{
		return GetCurrentItemList()[_selectedItem].currencyType;
	}

	/// <summary>
	/// Counts owned entries in the current sorted list.
	/// </summary>
	private int GetOwnedItemCount()
	{
		int ownedCount = 0;
		foreach (AvatarCustomizationData currSortedItemDatum in _currSortedItemData)
		{
			if (IsOwned(currSortedItemDatum))
			{
				ownedCount++;
			}
		}
		return ownedCount;
	}

	/// <summary>
	/// Wraps within the selectable count. With 5 entries, index 4 plus 1 gives 5 % 5 = 0, and index
	/// 0 minus 1 gives -1, which becomes 4. Any negative result goes to the last index. With a
	/// count of 0 the modulo throws DivideByZeroException. An owned target is equipped and closes
	/// an open confirmation; an unowned one opens the confirmation straight away.
	/// </summary>
	public void SelectNextItem(int direction)
	{
		GetCurrentItemList()[_selectedItem].SetSelection(isSelected: false);
		int nextIndex = _selectedItem + direction;
		int selectableCount = ((!_showUnowned) ? GetOwnedItemCount() : _currSortedItemData.Count);
		if (nextIndex < 0)
		{
			nextIndex = selectableCount - 1;
		}
		else
		{
			nextIndex %= selectableCount;
		}
		SetSelectedItem(nextIndex);
		if (IsOwned(_currSortedItemData[_selectedItem]))
		{
			_lastSelectedOwnedItem = _selectedItem;
			AssignSelectionToInventory();
			if (_purchaseConfirmIsOpen)
			{
				DeclinePurchase();
			}
		}
		else
		{
			ShowConfirmPurchasePopup();
		}
	}

	/// <summary>
	/// Phrases update only the phrase display. Other categories load the asset on the avatar and
	/// update the name label the same way RefreshItemMenu does.
	/// </summary>
	private void SetSelectedItem(int itemIndex, bool preview = false)
	{
		_selectedItem = itemIndex;
		GetCurrentItemList()[itemIndex].SetSelection(isSelected: true);
		if (IsPhraseCategory((SharedSDKUtils.AvatarCustomizationType)_selectedCategory))
		{
			_phraseDisplay.Show(_currSortedItemData[itemIndex].ID);
			return;
		}
		SharedSDKUtils.AvatarCustomizationType avatarCustomizationType = (SharedSDKUtils.AvatarCustomizationType)_selectedCategory;
		string assetName = _currSortedItemData[itemIndex].AssetName;
		ManagerSingleton<AvatarManager>.instance.LoadPlayerAvatarItem(avatarCustomizationType, assetName);
		if (_currSortedItemData[_selectedItem].ID.Contains("none") || !IsValidItemNameCategory(_selectedCategory))
		{
			_itemNameGO.SetActive(false);
			return;
		}
		_itemNameGO.SetActive(true);
		_itemLocTextName.SetTextByID(_currSortedItemData[_selectedItem].ID);
	}

	/// <summary>
	/// Marks the just-bought view as owned and selected.
	/// </summary>
	private void SetSelectedItemIcons()
	{
		GetCurrentItemList()[_selectedItem].SetOwned(isOwned: true);
		GetCurrentItemList()[_selectedItem].SetSelection(isSelected: true);
	}

	/// <summary>
	/// Same choice as activeList.
	/// </summary>
	private List<CustomizationItem> GetCurrentItemList()
	{
		if (IsPhraseCategory((SharedSDKUtils.AvatarCustomizationType)_selectedCategory))
		{
			return _spawnedPhraseCustomizations;
		}
		return _spawnedCustomizationItems;
	}

	/// <summary>
	/// Collapses any ID containing "none" to "none" before storing it. For example, "hat_m_none" is
	/// stored as "none".
	/// </summary>
	public void AddToInventory(SharedSDKUtils.AvatarCustomizationType type, string id)
	{
		if (id.Contains("none"))
		{
			id = "none";
		}
		_playerInventory.AddToInventory((int)type, id);
	}

	/// <summary>
	/// Does nothing while the inventory is unavailable.
	/// </summary>
	public void SaveCustomizations()
	{
		if (_playerInventory != null)
		{
			_playerInventory.SaveCustomizations();
		}
	}

	/// <summary>
	/// Runs SelectItemByID with the current index, which takes its same-index branch.
	/// </summary>
	private void AssignSelectionToInventory()
	{
		SelectItemByID(_selectedItem);
	}

	private void DeclinePurchase()
	{
		AnywhereCoroutine.Instance.unmanaged.StartCoroutine(IE_DeclinePurchase());
	}

	/// <summary>
	/// Waits until no overlay is open, so the revert happens after the error or pending overlay
	/// closes.
	/// </summary>
	private IEnumerator IE_DeclinePurchase()
	{
		while (ManagerSingleton<OverlayManager>.instance.hasOverlayOpen)
		{
			yield return null;
		}
		GetCurrentItemList()[_selectedItem].SetSelection(isSelected: false);
		GetCurrentItemList()[_selectedItem].SetBuyIcon(setIcon: false);
		SetSelectedItem(_lastSelectedOwnedItem, preview: true);
		PurchaseDrawerClosed();
	}

	/// <summary>
	/// A view is shown if it is owned, or if unowned entries are shown and the view reports itself
	/// valid. Only the first _currSortedItemData.Count views are touched.
	/// </summary>
	private void UpdateVisibleItems(List<CustomizationItem> itemList, int spawnCount)
	{
		for (int i = 0; i < _currSortedItemData.Count; i++)
		{
			bool active = itemList[i].isOwned || (_showUnowned && itemList[i].IsValid);
			itemList[i].gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Face - 1, the value SetState uses for no category, gives the overview. Head-area types share
	/// the head focus, and unlisted values fall back to Original.
	/// </summary>
	public CameraFocalPoints GetFocalPointForAvatarSlot(SharedSDKUtils.AvatarCustomizationType index)
	{
		switch (index)
		{
		case SharedSDKUtils.AvatarCustomizationType.Face - 1:
			return CameraFocalPoints.Overview;
		case SharedSDKUtils.AvatarCustomizationType.Face:
		case SharedSDKUtils.AvatarCustomizationType.Eyes:
		case SharedSDKUtils.AvatarCustomizationType.Hair:
		case SharedSDKUtils.AvatarCustomizationType.Hat:
		case SharedSDKUtils.AvatarCustomizationType.Glasses:
			return CameraFocalPoints.Head;
		case SharedSDKUtils.AvatarCustomizationType.Torso:
			return CameraFocalPoints.Torso;
		case SharedSDKUtils.AvatarCustomizationType.Legs:
			return CameraFocalPoints.Legs;
		case SharedSDKUtils.AvatarCustomizationType.Shoes:
			return CameraFocalPoints.Shoes;
		case SharedSDKUtils.AvatarCustomizationType.CatchphraseIntro:
		case SharedSDKUtils.AvatarCustomizationType.CatchphraseVictory:
			return CameraFocalPoints.CatchPhrase;
		case SharedSDKUtils.AvatarCustomizationType.EmotePose:
			return CameraFocalPoints.Versus;
		case SharedSDKUtils.AvatarCustomizationType.VictoryPose:
			return CameraFocalPoints.Victory;
		default:
			return CameraFocalPoints.Original;
		}
	}

	/// <summary>
	/// Ignored while a purchase confirmation is open. The no-category value collapses the menu and
	/// hides the phrase display; any other value expands the menu. Only the group objects for the
	/// given category stay active.
	/// </summary>
	public void SetState(int index)
	{
		if (_purchaseConfirmIsOpen)
		{
			return;
		}
		SharedSDKUtils.AvatarCustomizationType avatarCustomizationType = (SharedSDKUtils.AvatarCustomizationType)index;
		SetCameraState(avatarCustomizationType);
		if (avatarCustomizationType == SharedSDKUtils.AvatarCustomizationType.Face - 1)
		{
			SetCurrentAvatarStateAndItemsMenu(CurrentAvatarUIState.Closed);
			_isInExpandedState = false;
			DeactivatePhrase();
		}
		else
		{
			_isInExpandedState = true;
			SetCurrentAvatarStateAndItemsMenu(CurrentAvatarUIState.FullOpen);
		}
		if (_avatarGroupObjectsController)
		{
			_avatarGroupObjectsController.DeActivateAll();
			_avatarGroupObjectsController.Activate(avatarCustomizationType);
		}
	}

	public void SetCameraState(SharedSDKUtils.AvatarCustomizationType selectedCategory)
	{
		_currentFocalIndex = GetFocalPointForAvatarSlot(selectedCategory);
		if (_avatarViewParts)
		{
			_avatarViewParts.avatarCameraController.MoveToFocalPoint(_currentFocalIndex);
		}
	}

	/// <summary>
	/// Expanding returns the camera to the last category focus. Collapsing moves it to the overview
	/// and leaves the menu half open, or closed when closedState is true.
	/// </summary>
	public void ToggleExpand(bool closedState = false)
	{
		_isInExpandedState = !_isInExpandedState;
		if (_isInExpandedState)
		{
			if (_avatarViewParts)
			{
				_avatarViewParts.avatarCameraController.MoveToFocalPoint(_currentFocalIndex);
			}
			SetCurrentAvatarStateAndItemsMenu(CurrentAvatarUIState.FullOpen);
		}
		else
		{
			if (_avatarViewParts)
			{
				_avatarViewParts.avatarCameraController.MoveToFocalPoint(CameraFocalPoints.Overview);
			}
			SetCurrentAvatarStateAndItemsMenu((!closedState) ? CurrentAvatarUIState.HalfOpen : CurrentAvatarUIState.Closed);
		}
	}

	/// <summary>
	/// Changes the UI state without moving the camera, and the avatar state and the menu animator
	/// can differ. From expanded with closedState true, the avatar goes Closed and the menu
	/// HalfOpen. From collapsed with closedState false, both go FullOpen.
	/// </summary>
	public void ToggleExpandNoCamera(bool closedState = false)
	{
		_isInExpandedState = !_isInExpandedState;
		if (_isInExpandedState)
		{
			SetCurrentAvatarState(CurrentAvatarUIState.FullOpen);
			SetItemsMenuWithUIState((!closedState) ? CurrentAvatarUIState.FullOpen : CurrentAvatarUIState.HalfOpen);
		}
		else
		{
			SetCurrentAvatarState((!closedState) ? CurrentAvatarUIState.HalfOpen : CurrentAvatarUIState.Closed);
			SetItemsMenuWithUIState(CurrentAvatarUIState.HalfOpen);
		}
	}

	public void ResetCharacter()
	{
		if (_avatarViewParts)
		{
			_avatarViewParts.avatarCameraController.ResetCharacterOrientation();
			_avatarViewParts.avatarCameraController.MoveToFocalPoint(CameraFocalPoints.Overview);
		}
	}

	/// <summary>
	/// Returns every grid view to the "ItemCustomization" pool under the resource manager's pool
	/// transform. Phrase views stay.
	/// </summary>
	public void RemoveAllItemsInLists()
	{
		for (int i = 0; i < _spawnedCustomizationItems.Count; i++)
		{
			global::PathologicalGames.PoolManager.Pools["ItemCustomization"].Despawn(_spawnedCustomizationItems[i].transform, ManagerSingleton<ResourceManager>.instance._CustomizationPool.transform);
		}
		_spawnedCustomizationItems.Clear();
	}

	public void RemoveTypeItemsInLists(AvatarCustomizationItem item)
	{
	}

	/// <summary>
	/// The first check catches a destroyed component. The pool holds one view per entry of the
	/// largest non-phrase list; a Face key must exist or the first lookup throws. Views spawn
	/// inactive, and none spawn if the pool or the prefab is missing.
	/// </summary>
	private void SpawnGridItems()
	{
		if (!this || !base.gameObject || !_gridContent)
		{
			return;
		}
		int poolSize = _shopContents.customizationsByType[SharedSDKUtils.AvatarCustomizationType.Face].Count;
		foreach (SharedSDKUtils.AvatarCustomizationType key in _shopContents.customizationsByType.Keys)
		{
			if (key != SharedSDKUtils.AvatarCustomizationType.Face - 1 && !IsPhraseCategory(key))
			{
				poolSize = Mathf.Max(poolSize, _shopContents.GetListForType(key).Count);
			}
		}
		for (int i = 0; i < poolSize; i++)
		{
			if (global::PathologicalGames.PoolManager.Pools.TryGetValue("ItemCustomization", out var pool) && ManagerSingleton<ResourceManager>.instance._itemCustomizationPrefab)
			{
				Transform spawned = pool.Spawn(ManagerSingleton<ResourceManager>.instance._itemCustomizationPrefab.transform, _gridContent);
				if (spawned)
				{
					CustomizationItem item = spawned.GetComponent<CustomizationItem>();
					if (item)
					{
						item.Initialize(this);
						item.gameObject.SetActive(false);
						_spawnedCustomizationItems.Add(item);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sized by the larger of the Face list and the phrase lists. The prefab is picked by the
	/// orientation at spawn time. New views are appended to _spawnedPhraseCustomizations; nothing
	/// here clears that list.
	/// </summary>
	private void SpawnListItems()
	{
		Transform prefab = null;
		int poolSize = _shopContents.customizationsByType[SharedSDKUtils.AvatarCustomizationType.Face].Count;
		foreach (SharedSDKUtils.AvatarCustomizationType key in _shopContents.customizationsByType.Keys)
		{
			if (IsPhraseCategory(key))
			{
				poolSize = Mathf.Max(poolSize, _shopContents.GetListForType(key).Count);
			}
		}
		for (int i = 0; i < poolSize; i++)
		{
			if (global::PathologicalGames.PoolManager.Pools.TryGetValue("TextCustomization", out var pool))
			{
				if (GameManager.IsLandscapeAspectRatio())
				{
					prefab = ManagerSingleton<ResourceManager>.instance._textLandscapeCustomizationPrefab;
				}
				else
				{
					prefab = ManagerSingleton<ResourceManager>.instance._textCustomizationPrefab;
				}
				if (prefab)
				{
					Transform spawned = pool.Spawn(prefab, _verticalListContent);
					if (spawned)
					{
						CustomizationItem item = spawned.GetComponent<CustomizationItem>();
						if (item)
						{
							item.Initialize(this);
							item.gameObject.SetActive(false);
							_spawnedPhraseCustomizations.Add(item);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Forwards the drag only while dragging is enabled and a camera controller exists.
	/// </summary>
	public void DragEvent(Vector2 vec)
	{
		if (_canDrag && _avatarViewParts && _avatarViewParts.avatarCameraController)
		{
			_avatarViewParts.avatarCameraController.DragEvent(vec);
		}
	}

	public void SetDragState(bool state)
	{
		_canDrag = state;
	}

	/// <summary>
	/// Passed to SetLookAsync. IE_LoadAvatarGender checks task.IsFaulted separately.
	/// </summary>
	private void OnInventoryServiceError(ErrorResponse response)
	{
	}

	/// <summary>
	/// In landscape, zoom-in shows only when half open and zoom-out only when full open, so both
	/// are hidden when closed.
	/// </summary>
	private void SetCurrentAvatarState(CurrentAvatarUIState newCurrentState)
	{
		_currentUIState = newCurrentState;
		if (_isLandscape)
		{
			_zoomInIcon.SetActive(_currentUIState == CurrentAvatarUIState.HalfOpen);
			_zoomOutIcon.SetActive(_currentUIState == CurrentAvatarUIState.FullOpen);
		}
	}

	private void SetCurrentAvatarStateAndItemsMenu(CurrentAvatarUIState newCurrentState)
	{
		SetCurrentAvatarState(newCurrentState);
		SetItemsMenuWithUIState(newCurrentState);
	}

	private void SetItemsMenuWithUIState(CurrentAvatarUIState newCurrentState)
	{
		_itemsMenu.SetInteger(_stateIDHash, (int)newCurrentState);
	}

	public void CloseGroupObjectsListAndResetCamera()
	{
		_avatarGroupObjectsController.CloseList();
		if (_avatarViewParts && _avatarViewParts.avatarCameraController)
		{
			_avatarViewParts.avatarCameraController.ResetCharacterOrientation();
		}
	}

	/// <summary>
	/// Skips one frame first, so the snap starts after the frame in which RefreshItemMenu set up
	/// and activated the views.
	/// </summary>
	private IEnumerator SmoothSnapToTarget(RectTransform target)
	{
		yield return null;
		yield return _itemScrollController.SmoothSnapToTarget(target, autoScrollCurve, autoScrollDuration);
	}
}
