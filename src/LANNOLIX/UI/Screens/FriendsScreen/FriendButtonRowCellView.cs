/*
 * Builds one scroller row of friend buttons. Refresh destroys the previous buttons and
 * instantiates buttonPrefab copies under this transform, keeping the ones that carry a
 * FriendButtonEnhancedCellView. SetData hands the infos to those buttons in order and hides any
 * leftover buttons. The HorizontalLayoutGroup is switched on only while the children change.
 * DisableLayoutGroupCoroutine switches it off again after three end-of-frame waits, once the
 * positions have been laid out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _Rainier.Scripts.Utils.ReferenceProvider;
using EnhancedUI.EnhancedScroller;
using RainierClientSDK.source.Friend;
using SharedLogicUtils.Config;
using SharedLogicUtils.source.Services.OverworldObject;
using UnityEngine;
using UnityEngine.UI;


namespace LANNOLIX.UI.Screens.FriendsScreen
{
    public class FriendButtonRowCellView : EnhancedScrollerCellView
    {

        /// <summary>
        /// Number of buttons Refresh creates. SetData rejects more infos than there are buttons.
        /// </summary>
        [SerializeField, Tooltip("the number of friend button entries in the row")] private int entries = 2;
        public int Entries => entries;

        [SerializeField]
        private GameObject buttonPrefab;

        /// <summary>
        /// Holds only the instances whose prefab copy has the component, so its count can be lower
        /// than entries.
        /// </summary>
        private readonly List<FriendButtonEnhancedCellView> _buttonViews = new List<FriendButtonEnhancedCellView>();
        private HorizontalLayoutGroup layoutGroup;
        /// <summary>
        /// A single instance is reused for every end-of-frame yield.
        /// </summary>
        private readonly WaitForEndOfFrame wfeof = new WaitForEndOfFrame();

        private void Awake()
        {
            // Fetched before Refresh so that Refresh can enable the group while it rebuilds the
            // buttons.
            layoutGroup = GetComponent<HorizontalLayoutGroup>();

            Refresh();
        }

        private void OnDisable()
        {
            StopCoroutine(DisableLayoutGroupCoroutine());
            // The layout group is always left off while the row is disabled.
            layoutGroup.enabled = false;
        }

        /// <summary>
        /// Instantiate buttons for the specified entries row count
        /// </summary>
        /// <param name="newEntryCount"></param>
        public void Refresh(int newEntryCount = -1)
        {
            // A negative count keeps the current entries value. Calling this again replaces the
            // existing buttons, so _buttonViews matches entries.
            if (newEntryCount >= 0)
            {
                entries = newEntryCount;
            }

            // GetComponent returns null when the row has no HorizontalLayoutGroup; layout toggling
            // is then skipped throughout.
            if (layoutGroup != null)
            {
                layoutGroup.enabled = true;
            }
            // Rebuilding from scratch keeps _buttonViews in step with the new entries value.
            foreach (FriendButtonEnhancedCellView view in _buttonViews)
            {
                Destroy(view.gameObject);
            }
            _buttonViews.Clear();
            for (int i = 0; i < entries; i++)
            {
                GameObject buttonGO = Instantiate(buttonPrefab, transform);
                FriendButtonEnhancedCellView button = buttonGO.GetComponent<FriendButtonEnhancedCellView>();
                // Instances without the component are not tracked, so SetData never addresses
                // them.
                if (button == null)
                {
                    continue;
                }

                _buttonViews.Add(button);
            }
            StartCoroutine(DisableLayoutGroupCoroutine());
        }

        /// <summary>
        /// Set (wait, another) layout group for the list of buttoncell controllers
        /// </summary>
        public void SetData(List<FriendInfo> infos, IConfigLoader configLoader, Action<string> onAcceptFriend, Action<string> onDenyFriend, Action<string, bool> onAcceptChallenge, Action<string> onSelectFriend)
        {
            // Example: with 2 buttons and 3 infos, an error is logged and no button is changed.
            if (infos.Count > _buttonViews.Count)
            {
                Debug.LogError($"expected '{_buttonViews.Count}/{entries}' friend infos but got '{infos.Count}'");
                return;
            }

            if (layoutGroup != null)
            {
                layoutGroup.enabled = true;
            }
            for (int i = 0; i < _buttonViews.Count; i++)
            {
                // Example: with 2 buttons and 1 info, button 1 gets alpha 0, default data and null
                // callbacks, while button 0 shows the info.
                if (i >= infos.Count)
                {
                    _buttonViews[i].CanvasGroup.alpha = 0f;
                    _buttonViews[i].SetData(default, configLoader, null, null, null, null);
                    continue;
                }
                _buttonViews[i].CanvasGroup.alpha = 1f;
                _buttonViews[i].SetData(infos[i], configLoader, onAcceptFriend, onDenyFriend, onAcceptChallenge, onSelectFriend);
            }

            // Unity cannot start a coroutine on an inactive GameObject. When inactive, the group
            // stays enabled until OnDisable or a later call.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DisableLayoutGroupCoroutine());
            }
        }

        /// <summary>
        /// For cas that the children buttons would be reconfigured live, we will wait to let the bounds resolve
        /// </summary>
        private IEnumerator DisableLayoutGroupCoroutine()
        {
            if (layoutGroup == null)
            {
                yield break;
            }

            // Three end-of-frame waits give the layout group time to position the new or
            // reconfigured children before it is switched off.
            yield return wfeof;
            yield return wfeof;
            yield return wfeof;

            layoutGroup.enabled = false;
        }
    }
}
