/*
 * Shows how many friends are online. Awake resolves the IFriendService from a reference provider
 * and keeps its friends dictionary. Each enable starts a coroutine that counts the online entries
 * once per second. The text and the canvas group alpha change only when the count differs from the
 * last value shown, and the group is visible only when the count is above zero.
 */
using System.Collections;
using System.Collections.ObjectModel;
using _Rainier.Scripts.Decorators;
using _Rainier.Scripts.Utils.ReferenceProvider;
using RainierClientSDK;
using RainierClientSDK.source.Friend;
using LANNOLIX.Localization;
using UnityEngine;

namespace LANNOLIX.UI.Screens.FriendsScreen
{
    public class FriendOnlineCountView : MonoBehaviour
    {
        private IFriendService friendsQuery;

        /// <summary>
        /// Starting at -1 makes the first poll always write. For example, a first count of 0
        /// differs from -1, so the text shows "0" and the alpha becomes 0.
        /// </summary>
        private int onlineCount = -1;
        private ReadOnlyDictionary<string, FriendInfo> friends;
        
        [SerializeField, RequiredDecorator("the provider for the friend service")] private ComponentReferenceProvider serviceReferenceProvider;
        [SerializeField, RequiredDecorator("the text to display the friend count")] private LocText friendCountText;
        [SerializeField, RequiredDecorator("the canvas group to control the view's visibility")] private CanvasGroup friendViewGroup;

        /// <summary>
        /// One WaitForSeconds instance of POLL_TIME seconds is reused for every poll.
        /// </summary>
        private readonly WaitForSeconds waitForSeconds = new WaitForSeconds(POLL_TIME);

        private const float POLL_TIME = 1f;

        public void Awake()
        {
            serviceReferenceProvider.TryGetReference(out friendsQuery);
            friends = friendsQuery.friends;
        }

        private void OnEnable()
        {
            StartCoroutine(PollFriendsCount());
        }

        private IEnumerator PollFriendsCount()
        {
            // Coroutines keep running after a MonoBehaviour is disabled, so this check ends the
            // loop instead. Each OnEnable then starts a fresh loop.
            while (enabled)
            {
                int online = 0;

                foreach (var friend in friends)
                {
                    if (friend.Value.online)
                    {
                        online++;
                    }
                }

                if (onlineCount != online)
                {
                    onlineCount = online;
                    friendCountText.SetTextDirect(onlineCount.ToString());
                    friendViewGroup.alpha = onlineCount > 0 ? 1 : 0;
                }

                yield return waitForSeconds;
            }
        }
    }
}
