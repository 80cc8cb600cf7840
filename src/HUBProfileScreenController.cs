/*
 * Runs the Profile hub screen. It shows the player's display name, switches between an avatar
 * customisation panel and a stats panel, handles the male and female toggles that change the
 * avatar, and may open the friends menu on arrival when friend notifications are pending. A
 * separate HUBProfileController, handed in through SetProfileController, handles dragging, the
 * object list and the camera reset, and in landscape its activation is driven from this screen's
 * OnActivate and OnDeactivate. The name comes from the login data when NetworkProfile accepts it;
 * otherwise a random two-word name is generated and stored. It is refreshed at Start and on each
 * login event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using LANNOLIX.Localization;
using _Rainier.Scripts.Utils.ReferenceProvider;
using _Rainier.Scripts.Decorators;

public class HUBProfileScreenController : HUBScreenController
{
    #region Fields

    #region Required
    [RequiredDecorator("needed to provide reference to the friends monitor")]
    [SerializeField]
    private ComponentReferenceProvider _sceneComponentReferenceProvider;

    /// <summary>
    /// Taken from the scene reference provider in Start; it is null when missing, and each use
    /// checks it.
    /// </summary>
    private FriendNotificationMonitor _friendNotificationMonitor;
    
    [RequiredDecorator("needed to provide reference for the FTUEManager")]
    [SerializeField]
    private ComponentReferenceProvider singletonReferenceProvider;
    
    [SerializeField] private ToggleGroup _localToggleGroup;
    [SerializeField] private Toggle _maleToggle;
    [SerializeField] private Toggle _femaleToggle;

    [SerializeField] private LocText _playerName;
    
    [SerializeField] private GameObject _topNavigationHud;

    [SerializeField] private GameObject _customizationTopHud;
    #endregion

    #region Optional

    [Header("Optional References")]
    [SerializeField] private AnimatedSetActive _avatarScreenGroup;

    [SerializeField] private AnimatedSetActive _statScreenGroup;
    #endregion

    #region Non-Serialized
    private AvatarViewParts _avatarViewParts;
    /// <summary>
    /// Starting at true matches the male choice before InitializeGender runs; the two flags record
    /// which choice was last applied so ToggleMale and ToggleFemale can ignore repeats.
    /// </summary>
    private bool _previousMaleToggle = true;

    /// <summary>
    /// Set from outside through SetProfileController; OnActivate and OnDeactivate in landscape,
    /// ShowStats and ShowCustomizations use it without a null check, so it must be assigned first.
    /// </summary>
    private HUBProfileController _hubProfileController;
    private bool _previousFemaleToggle;
    #endregion

    #endregion

    #region Properties

    public override HUBMainGroups _mainHubGroup => HUBMainGroups.Profile;
    
    protected override bool _canSwipe => true;

    public override ScreenToReopen screenToReopen => ScreenToReopen.Social;
    
    protected override bool _showBottomHud => !GameManager.IsLandscapeAspectRatio();
    
    protected override bool _showTopHud => GameManager.IsLandscapeAspectRatio();
    #endregion

    [SerializeField] private CanvasGroup _friendNotificationDot;
    [Tooltip("The button that opens the friends menu when clicked.")]
    [SerializeField] private Button friendsButton;

    #region Overrides

    protected override void Awake()
    {
        base.Awake();
        // Registers this screen with the avatar manager only when that singleton exists at Awake.
        if (ManagerSingleton<AvatarManager>.instance)
        {
            ManagerSingleton<AvatarManager>.instance.SetProfileScreenController(this);
            _avatarViewParts = ManagerSingleton<AvatarManager>.instance.GetAvatarViewParts();
        }
    }

    private FTUEManager ftueManager;
    
    protected override void Start()
    {
        if (ManagerSingleton<LoginManager>.instance)
        {
            // Subscribing before the immediate UpdateName call means both the current login and
            // any later ones update the name.
            ManagerSingleton<LoginManager>.instance.OnLoggedIn.AddListener(UpdateName);
            UpdateName();
        }
        if (_sceneComponentReferenceProvider)
        {
            _sceneComponentReferenceProvider.TryGetReference(out _friendNotificationMonitor);
        }

        if (singletonReferenceProvider)
        {
            singletonReferenceProvider.TryGetReference(out ftueManager);
        }
        
        base.Start();
    }

    private void Update()
    {
        // Each frame the friend dot is fully shown for any status other than None and hidden for
        // None.
        if (_friendNotificationDot && _friendNotificationMonitor)
            _friendNotificationDot.alpha = _friendNotificationMonitor.friendNotificationStatus == FriendNotificationMonitor.FriendNotificationStatus.None ? 0 : 1;
    }
    
    private void OnDestroy()
    {
        // Mirrors the subscription in Start so a destroyed screen is no longer called on login.
        if (ManagerSingleton<LoginManager>.instance) ManagerSingleton<LoginManager>.instance.OnLoggedIn.RemoveListener(UpdateName);
    }

    public override void OnActivate(HUBGroupController prevGroup)
    {
        // Landscape only: the profile controller is activated before the base activation runs.
        if (GameManager.IsLandscapeAspectRatio()) _hubProfileController.InternalActivation();
        base.OnActivate(prevGroup);

        if (_playerName) _playerName.SetTextDirect(NetworkProfile.GetPlayerName());

        // Resets the local toggle group to its first entry on every visit.
        if (_localToggleGroup) _CoreUtils.ActivateAtIndex(_localToggleGroup, 0);

        // Each visit starts on the customisation panel with stats hidden, but only when both
        // panels are assigned.
        if (_avatarScreenGroup != null && _statScreenGroup != null)
        {
            _avatarScreenGroup.Show();
            _statScreenGroup.Hide();
        }
        
        // This is used to reset the GameType/GameMode button from youre choosing a challenge deck.
        // This makes the apperance of your deck selection always allow for the 3v3 modes to showw up in the
        // dismantler UI.
        if (HUBGameModeController.IsChallengeDeckSelection)
        {
            HUBGameModeController.IsChallengeDeckSelection = false;
            HUBGameModeController.RestoreGameTypeModeBackup();
        }

        if (_friendNotificationMonitor && friendsButton)
        {
            // Any pending friend notification opens the friends menu by invoking the button's
            // click handlers, unless the first-time-user flow is running; when no FTUE manager was
            // found the menu opens too.
            if (_friendNotificationMonitor.friendNotificationStatus != FriendNotificationMonitor.FriendNotificationStatus.None)
            {
                if (!ftueManager || !ftueManager.runFTUE)
                {
                    friendsButton.onClick.Invoke();
                }
            }
        }
    }

    public override void OnDeactivate(HUBGroupController prevGroup)
    {
        if (GameManager.IsLandscapeAspectRatio()) _hubProfileController.InternalDeactivation();
        
        base.OnDeactivate(prevGroup);
    }

    #endregion

    public void ShowStats()
    {
        // Only acts while the stats panel is hidden, so repeated calls do not reset the camera
        // again; dragging is turned off while stats are shown.
        if (_avatarScreenGroup && _statScreenGroup && !_statScreenGroup.currentlyVisible)
        {
            _hubProfileController.SetDragState(false);
            _hubProfileController.CloseGroupObjectsListAndResetCamera();
            _avatarScreenGroup.Hide();
            _statScreenGroup.Show();
        }
    }

    public void ShowCustomizations()
    {
        // The reverse of ShowStats: it acts only while the avatar panel is hidden, and it turns
        // dragging back on.
        if (_avatarScreenGroup && _statScreenGroup && !_avatarScreenGroup.currentlyVisible)
        {
            _hubProfileController.SetDragState(true);
            _avatarScreenGroup.Show();
            _statScreenGroup.Hide();
        }
    }

    public void EndModifyText(string value)
    {
        // Saves the name NetworkProfile currently holds under the playerName key and shows it in
        // the label.
        PlayerPrefs.SetString("playerName", NetworkProfile.GetPlayerName());
        if (_playerName) _playerName.SetTextDirect(NetworkProfile.GetPlayerName());
    }

    #region Methods

    public override void Initialize()
    {
        base.Initialize();
    } 
    
    public override void CycleMultiPress()
    {
        // Advances the toggle group by one entry on each multi-press.
        if (_localToggleGroup) _CoreUtils.ActivateNext(_localToggleGroup);
    }

    /// <summary>
    /// Both toggles and both flags come from one value, so exactly one choice is on. The isOn
    /// assignments happen before the listeners are added, so they do not reach ToggleMale or
    /// ToggleFemale through them; each call adds a further pair of listeners.
    /// </summary>
    public void InitializeGender(bool isMale)
    {
        _maleToggle.isOn = isMale;
        _femaleToggle.isOn = !isMale;

        _previousMaleToggle = isMale;
        _previousFemaleToggle = !isMale;

        _maleToggle.onValueChanged.AddListener((a) => { ToggleMale(_maleToggle); });
        _femaleToggle.onValueChanged.AddListener((a) => { ToggleFemale(_femaleToggle); });
    }

    public void ToggleMale(Toggle tog)
    {
        // A male event returns early while the male flag is set. After InitializeGender(false) the
        // flag is false, so turning male on records true, clears the female flag and calls
        // ChangeToMale.
        if (_previousMaleToggle) return;
        _previousMaleToggle = tog.isOn;
        _previousFemaleToggle = false;

        if (tog.isOn)
            ManagerSingleton<AvatarManager>.instance.ChangeToMale();
    }

    public void ToggleFemale(Toggle tog)
    {
        // Same guard for female: once female was applied, further female events return until a
        // male choice clears the flag.
        if (_previousFemaleToggle) return;
        _previousFemaleToggle = tog.isOn;
        _previousMaleToggle = false;

        if (tog.isOn)
            ManagerSingleton<AvatarManager>.instance.ChangeToFemale();
    }

    public void ToggleCustomizationClose(bool activateTopNavigationHUD)
    {
        // true shows the navigation HUD and hides the customisation HUD, and false does the
        // reverse, so exactly one of them is active.
        _topNavigationHud.SetActive(activateTopNavigationHUD);
        _customizationTopHud.SetActive(!activateTopNavigationHUD);
    }

    public GameObject GetCustomizationHUD() => _customizationTopHud;
    #endregion

    public void SetProfileController(HUBProfileController hubPC)
    {
        _hubProfileController = hubPC;
    }

    /// <summary>
    /// Word lists for the fallback name; one entry from each list is joined with a space.
    /// </summary>
    private static readonly string[] preNames = new[]
    {
        "Red", "Blue", "Green", "Purple", "Brown", "Pink", "Orange", "Yellow", "Metal", "Lightning", "Fire", "Water", "Ice", "Dark", 
        "Fariy", "Grass", "Psychic", "Fighting", "Bug", "Ghost", "Poison", "flying", "Ground", "Rock", "Colorless" 
    };

    private static readonly string[] daldedorNames = new[]
    {
        "Pikachu", "Charmanader", "Weedle", "farfetchd", "Absol", "Ponyta", "Eevee", "Meowth", "Dratini", "Litten", "Rowlett",
        "Volcanion", "MrMime", "Ditto", "Chimchar", "Gulpin", "Jirachi", "Jynx", "Slowpoke", "Skarmony", "Klefki", "Toucannon",
        "Omastar", "Maractus", "Smeargle", "Spinda", "Sandygast", "Relicanth", "Rattata", "Numel", "Keldeo", "Teddiursa", "Entei",
        "Charjabug", "Garbodor", "Snorunt", "Victini", "Bunnelby", "Empoleon", "Beheeyem", "Bellsprout", "Swablu", "Crabominable",
        "Pineco", "Dunsparce", "Fletchling", "Mantyke", "Tropius", "Blissey", "Ferrothorn", "Suicune", "Poliwhirl", "Furret",
        "Quagsire", "Grovyle", "Solgaleo", "Pumpkaboo", "Swadloon", "Machoke", "Fraxure"
    };
    
    private void UpdateName()
    {
        string name = string.Empty;
        // SetPlayerName's result chooses the branch: when it accepts the login screen name, the
        // stored value is read back and shown.
        if (NetworkProfile.SetPlayerName(ManagerSingleton<LoginManager>.instance.loginData.UserData.screen_name))
        {
            name = NetworkProfile.GetPlayerName();
        }
        else
        {
            // Random.Range with int bounds excludes the upper bound, so both indices stay inside
            // their arrays. A prefix index of 1 gives a name starting with Blue, then a space and
            // an entry from the second list.
            int prefixPicker = UnityEngine.Random.Range(0, preNames.Length);
            int monPicker = UnityEngine.Random.Range(0, daldedorNames.Length);
            name = preNames[prefixPicker] + " " + daldedorNames[monPicker];
            // The generated name is stored without checking SetPlayerName's result, and it is
            // shown either way.
            NetworkProfile.SetPlayerName(name);
        }

        if (_playerName) _playerName.SetTextDirect(name);
    }
}
