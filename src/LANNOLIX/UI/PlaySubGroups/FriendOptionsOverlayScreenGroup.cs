/*
 * Friend options overlay. Its buttons call ChallengeFriend, RemoveFriend and Close, which raise
 * the matching UnityEvents for listeners to act on, while callers set the header text and which
 * buttons are interactable. OnActivate stores the overlay manager that Close later uses to close
 * this overlay.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using _Rainier.Scripts.Decorators;
using LANNOLIX.Localization;

namespace LANNOLIX.UI.PlaySubGroups
{
    public class FriendOptionsOverlayScreenGroup : OverlayScreenGroup
    {
        private OverlayManager overlayManager;
        public UnityEvent OnChallengeFriend;
        public UnityEvent OnRemoveFriend;
        public UnityEvent OnClose;

        [SerializeField, RequiredDecorator("header text")]
        TMP_Text headerText;
        [SerializeField, RequiredDecorator("button to allow removing")]
        Button removeOption;
        [SerializeField, RequiredDecorator("button to allow challenging")]
        Button challengeOption;

        public override void OnActivate(OverlayManager manager)
        {
            overlayManager = manager;
            base.OnActivate(manager);
        }

        public override void OnDeActivate()
        {
            base.OnDeActivate();
        }

        public void Close()
        {
            // OnActivate must have run first, since overlayManager is only set there.
            overlayManager.CloseOverlay(this);
            OnClose?.Invoke();
        }

        public void ChallengeFriend()
        {
            OnChallengeFriend?.Invoke();
        }

        public void RemoveFriend()
        {
            OnRemoveFriend?.Invoke();
        }

        public void SetHeaderText(string text)
        {
            this.headerText.text = text;
        }

        public void SetOptions(bool remove, bool challenge)
        {
            // Disabled buttons stay visible but cannot be clicked.
            this.removeOption.interactable = remove;
            this.challengeOption.interactable = challenge;
        }
    }
}
