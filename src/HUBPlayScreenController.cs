/*
 * Drives the Play hub screen. It places the shared avatars and camera, refreshes the game-mode
 * deck info a frame after being shown, and shows or hides two indicators: a social badge fed by a
 * friend notification monitor, and an inbox dot fed by the inbox manager's cached responses.
 * Initialize, Activate and OnActivate can each request the deck refresh, and one coroutine handle
 * keeps them to a single pending run. OnActivate starts friend monitoring and subscribes to inbox
 * cache updates, and OnDeactivate undoes both along with the camera and effect objects, so the two
 * calls are expected in pairs.
 */
#region Imports
using UnityEngine;
using System.Collections;
using LANNOLIX.Coroutines;
using Platform.Sdk.Models.Auth;
using SharedLogicUtils.DataTypes;
using Platform.Sdk.Models.Inbox;
using Platform.Sdk.Models;
using _Rainier.Scripts.Utils.ReferenceProvider;
using _Rainier.Scripts.Decorators;
using System.Collections.Generic;
using RainierCompendium;
using LANNOLIX.Localization;
using RainierClientSDK.source.Inbox;
using SharedLogicUtils.source.DataTypes.Inbox;
using LANNOLIX.Localization.Impl;
using static AvatarViewParts;
#endregion

public class HUBPlayScreenController : HUBScreenController 
{
    #region Variables

    #region Required Variables

    [RequiredDecorator("needed to provide reference to the friends monitor")]
    [SerializeField]
    private ComponentReferenceProvider _sceneComponentReferenceProvider;

    /// <summary>
    /// Looked up in Start from the scene reference provider; it stays null when the provider is
    /// unassigned or holds no monitor, and every use checks it first.
    /// </summary>
    private FriendNotificationMonitor _friendNotificationMonitor;
    
    [SerializeField] private HUBDeckSelectController deckSelector;
    [SerializeField] private HUBGameModeController gameModeController;

    [SerializeField] private GameObject _sendFakeInboxMessageForm;

    [SerializeField] private GameObject _notificationDot;

    #endregion
    
    #region Optional Variables

    [Tooltip("A list of GameObjects that are turned on when this screen activates and are turned off when this screen deactivates.")]
    [SerializeField] private List<GameObject> vfxGameObjects;

    [SerializeField] private CanvasGroup _socialNotificationCanvasGroup;

    #endregion
    
    #region Private Variables
    
    private AvatarViewParts _avatarViewParts;
    
    /// <summary>
    /// Non-null while a PlayScreenRequest run is pending; the coroutine clears it itself so a later
    /// request can start a new run.
    /// </summary>
    private Coroutine _playScreenRequestHandle;
    
    /// <summary>
    /// Set on the first Initialize and not cleared anywhere in this class, so the inbox refresh is
    /// started at most once per instance.
    /// </summary>
    private Coroutine _notificationDotDisplayHandle;

    private InboxResponse _lastInboxResponse;
    
    #endregion
    
    #endregion

    #region Properties

    protected override bool _canSwipe => true;

    public override HUBMainGroups _mainHubGroup => HUBMainGroups.Play;

    protected override bool _showTopHud => GameManager.IsLandscapeAspectRatio();
    #endregion

    #region Overrides

    protected override void Start() {

        base.Start();
        if (_sceneComponentReferenceProvider)
        {
            _sceneComponentReferenceProvider.TryGetReference(out _friendNotificationMonitor);
        }
    }
    
    public override void Initialize()
    {
        _avatarViewParts = ManagerSingleton<AvatarManager>.instance.GetAvatarViewParts();
        if (_avatarViewParts)
        {
            ManagerSingleton<AvatarManager>.instance.ParentAvatars(_avatarViewParts.playerAvatarTransformHolder, _avatarViewParts.opponentAvatarTransformHolder);
            ManagerSingleton<AvatarManager>.instance.LoadLighting(true, AvatarLighting.Profile);
        }
        // The null check lets Initialize, Activate and OnActivate all ask for the refresh in the
        // same frame while only one coroutine runs.
        if (_playScreenRequestHandle == null) _playScreenRequestHandle = AnywhereCoroutine.Instance.StartCoroutine(PlayScreenRequest());
        if (_notificationDotDisplayHandle == null) _notificationDotDisplayHandle = AnywhereCoroutine.Instance.StartCoroutine(GetLatestFromInbox());
        base.Initialize();
    }

    public override void Activate()
    {
        // While the main menu is navigating, the whole activation is skipped, including the base
        // call, not just the refresh.
        if (!ManagerSingleton<RainierManager>.instance._mainMenuController.navBusy)
        {
            if (_playScreenRequestHandle == null) _playScreenRequestHandle = AnywhereCoroutine.Instance.StartCoroutine(PlayScreenRequest());
            base.Activate();
        }
    }

    private void Update()
    {
        // Runs every frame: alpha 0 hides the social badge while the monitor reports None, and any
        // other status shows it at alpha 1.
        if (_socialNotificationCanvasGroup && _friendNotificationMonitor)
            _socialNotificationCanvasGroup.alpha = _friendNotificationMonitor.friendNotificationStatus == FriendNotificationMonitor.FriendNotificationStatus.None ? 0 : 1;
    } 
    
    private IEnumerator GetLatestFromInbox()
    {
        // Waits on the manager's cache update; the dot is redrawn through the cache listener added
        // in OnActivate, not here.
        yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
    }
    
    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);

        if (_playScreenRequestHandle == null) _playScreenRequestHandle = AnywhereCoroutine.Instance.StartCoroutine(PlayScreenRequest());

        if (_avatarViewParts)
        {
            _avatarViewParts.avatarCameraController.Activate();
            _avatarViewParts.avatarCameraController.ResetCharacterOrientation(true);
            _avatarViewParts.avatarCameraController.MoveToFocalPoint(CameraFocalPoints.Profile, true);
        }

        if (vfxGameObjects != null)
        {
            for (int i = 0; i < vfxGameObjects.Count; i++)
            {
                if (vfxGameObjects[i]) vfxGameObjects[i].SetActive(true);
            }
        }

        if (_friendNotificationMonitor) _friendNotificationMonitor.StartMonitoring(FriendNotificationMonitor.RequestOptions.Requests);
        // Paired with the removal in OnDeactivate; while subscribed, each cache update
        // re-evaluates the inbox dot.
        ManagerSingleton<InboxManager>.instance.AddCacheUpdateListener(OnInboxManagerCacheUpdated);
    }

    private void OnInboxManagerCacheUpdated(List<InboxResponse> cache)
    {
        // Unity's overloaded bool check is false once this component is destroyed, so a late cache
        // callback does nothing instead of touching a destroyed object.
        if (this) TryToDisplayNotificationDot();
    }
    
    private IEnumerator PlayScreenRequest()
    {
        // Defers the deck refresh by one frame after the request.
        yield return null;
        SetupPlayScreenParts(false);

        _playScreenRequestHandle = null;
    }

    public override void OnDeactivate(HUBGroupController nextGroup)
    {
        if (_avatarViewParts) _avatarViewParts.avatarCameraController.DeActivate();

        if (vfxGameObjects != null)
        {
            for (int i = 0; i < vfxGameObjects.Count; i++)
            {
                if (vfxGameObjects[i]) vfxGameObjects[i].SetActive(false);
            }
        }

        if (_friendNotificationMonitor) _friendNotificationMonitor.StopMonitoring();
        ManagerSingleton<InboxManager>.instance.RemoveCacheUpdateListener(OnInboxManagerCacheUpdated);
    }

    public void OnDisable()
    {
        // Stops friend polling whenever the component is disabled, whether or not OnDeactivate
        // ran.
        if (_friendNotificationMonitor) _friendNotificationMonitor.StopMonitoring();
    }
    #endregion
    
    #region Methods

    private void SetupPlayScreenParts(bool dataUnavailable)
    {
        gameModeController.UpdateDeckInfo();
    }

    /// <summary>
    /// The dot is shown when any successful UnRead response holds a message whose receivedOn is 0.
    /// For example, with one failed response and one successful UnRead response holding receivedOn
    /// values 5 and 0, the dot shows; the failed one is skipped whatever it holds.
    /// </summary>
    public void TryToDisplayNotificationDot()
    {
        if (_notificationDot)
        {
            bool hasUnreadMessages = false;
            List<InboxResponse> inboxResponses = ManagerSingleton<InboxManager>.instance.GetCachedInboxResponses();
            foreach (var inboxResponse in inboxResponses)
            {
                if (inboxResponse.responseType == ResponseType.UnRead && inboxResponse.success)
                {
                    foreach (var inboxMessageInfo in inboxResponse.GetInboxData())
                    {
                        if (inboxMessageInfo.receivedOn == 0)
                        {
                            hasUnreadMessages = true;
                            // break leaves only the inner loop; the outer loop keeps scanning,
                            // which cannot change the result once the flag is true.
                            break;
                        }
                    }
                }
            }
            // An empty cache also hides the dot, since the flag starts false.
            _notificationDot.gameObject.SetActive(hasUnreadMessages);
        }
    }
    #endregion
}
