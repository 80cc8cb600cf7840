/*
 * Social hub screen controller. Each frame it shows the friend tab's notification dot while the
 * FriendNotificationMonitor reports any status other than None. On activation it raises
 * OnScreenActivate and resolves the friend service, the notification monitor and the FTUE manager
 * from reference providers. It then switches socialPageTabManager to the friends page when a
 * notification is pending, the previous group was not the profile controller, and no FTUE is
 * running.
 */
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils.ReferenceProvider;
using AltUnityTester.AltUnityDriver.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.SeasonRank;
using SharedLogicUtils;
using LANNOLIX;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RainierClientSDK.source.Overworld.Object;
using RainierClientSDK.source.Overworld.User;
using SharedLogicUtils.DataTypes;
using SharedLogicUtils.DataTypes.Overworld;
using SharedLogicUtils.source.DataTypes.Responses;
using SharedLogicUtils.source.DataTypes.Shop;
using SharedLogicUtils.source.Services.OverworldObject;
using SharedLogicUtils.Services.Conversion;
using SharedLogicUtils.source.Services.MapObject.Requests;
using SharedLogicUtils.source.Services.Images.Cache;
using SharedLogicUtils.source.Services.Mission.Transaction;
using SharedLogicUtils.source.Services.Query.Responses;
using SharedLogicUtils.source.Services.Responses;
using SharedLogicUtils.source.Services.Tracking;
using EnhancedUI.EnhancedScroller;
using SharedLogicUtils.source.Services.Storefront.Objects.Content;
using SharedLogicUtils.Services.EncounterFlow;
using SharedLogicUtils.source.DataTypes.Animations;
using SharedLogicUtils.source.DataTypes.SeasonRank;
using SharedLogicUtils.source.Services.Mission.Objects.Content;
using LANNOLIX.Commands;
using LANNOLIX.Commands.Sequence;
using LANNOLIX.Parsing;
using LANNOLIX.UI.Screens.ShopScreen;
using TMPro;

namespace LANNOLIX.UI.Screens
{
    public class SocialHUBScreenController : HUBScreenController
    {
        public override ScreenToReopen screenToReopen => ScreenToReopen.Social;

        [RequiredDecorator("needed to provide reference to the friends monitor")][SerializeField]
        private ComponentReferenceProvider _sceneComponentReferenceProvider;
        [RequiredDecorator("needed to provide reference to the ftue manager")][SerializeField]
        private ComponentReferenceProvider singletonReferenceProvider;
        /// <summary>
        /// Resolved in OnActivate; until then Update leaves the notification dot untouched.
        /// </summary>
        private FriendNotificationMonitor _friendNotificationMonitor;
        
        [RequiredDecorator("needed to provide reference for friends service")][SerializeField]
        private ComponentReferenceProvider serviceReferenceProvider;
        
        /// <summary>
        /// Must match the friends page's index in socialPageTabManager, which SetMainPage receives
        /// when a notification is pending.
        /// </summary>
        [Tooltip("The page index to set when navigating to this screen with a friend request. It should be the index of the friends page in the socialPageTabManager")][SerializeField]
        private int friendsPageTabIndex = 1;
        private IFriendService friendQuery;
        public UnityEvent OnScreenActivate;
            
        [SerializeField]
        private CanvasGroup _friendTabNotificationDot;
        
        [SerializeField]
        private PageDragManager socialPageTabManager;
        
        private FTUEManager ftueManager;
        protected void Update()
        {
            if (_friendTabNotificationDot && _friendNotificationMonitor)
            {
                // The dot is either fully shown or fully hidden; there is no partial alpha.
                _friendTabNotificationDot.alpha = _friendNotificationMonitor.friendNotificationStatus !=
                                                  FriendNotificationMonitor.FriendNotificationStatus.None 
                    ? 1f : 0f;
            }
        }
        

        public override void OnActivate(HUBGroupController prevGroup)
        {
            OnScreenActivate?.Invoke();
            
            if (serviceReferenceProvider != null)
            {
                // The friend service is looked up again on every activation, unlike the monitor
                // and the FTUE manager below.
                serviceReferenceProvider.TryGetReference(out friendQuery);
            }

            // Looked up only while unresolved, so later activations reuse the first reference
            // found.
            if (!_friendNotificationMonitor && _sceneComponentReferenceProvider)
            {
                _sceneComponentReferenceProvider.TryGetReference(out _friendNotificationMonitor);
            }
            
            if (!ftueManager && singletonReferenceProvider)
            {
                singletonReferenceProvider.TryGetReference(out this.ftueManager);
            }

            if (_friendNotificationMonitor && socialPageTabManager &&
                _friendNotificationMonitor.friendNotificationStatus != FriendNotificationMonitor.FriendNotificationStatus.None &&
                prevGroup != mainMenuController.profileController)
            {
                // A missing FTUE manager counts as no FTUE running, so the page still switches.
                if (ftueManager == null || !ftueManager.runFTUE)
                {
                    socialPageTabManager.SetMainPage(friendsPageTabIndex);
                }
            }
        }
    }
}
