/*
 * Drawer option for a selected friend, built from setup data that carries the friend's screen
 * name. Setup records the parent drawer after running the base setup so that Close can hide it.
 * Close therefore has to be called after Setup.
 */
using RainierClientSDK.source.Friend;
using RainierClientSDK.source.MatchMaking;
using SharedLogicUtils.DataTypes;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;
using MatchLogic;
using _Rainier.Scripts.Utils;

namespace _Rainier.Scripts.UI.ModalDrawer.DrawerOptionTypes
{
    public class FriendSelectionModalOption : ModalDrawerOption
    {
        /// <summary>
        /// Setup data passed to Setup, holding the friend's screen name.
        /// </summary>
        public class FriendSelectionOptionSetupData : ModalOptionSetupData
        {
            public string friendName;

            public FriendSelectionOptionSetupData(string screenName) : base()
            {
                friendName = screenName;
            }
        }
        
        /// <summary>
        /// Set only in Setup, so it is null before Setup runs.
        /// </summary>
        private ModalElementContainer parentDrawer;
        
        public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
        {
            base.Setup(parentDrawer, setupData);
            this.parentDrawer = parentDrawer; 
        }

        public void Close()
        {
            parentDrawer.Hide();
        }

        public void Challenge()
        {
        }

        public void RemoveFriend()
        {
        }
    }
}
