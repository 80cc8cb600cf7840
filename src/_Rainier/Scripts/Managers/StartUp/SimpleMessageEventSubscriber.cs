/*
 * Shows a restart dialog whenever something publishes to the message/restartMessage endpoint of
 * the game manager's message bus. On enable, a coroutine checks each frame until
 * GameManager.instance exists, then subscribes and keeps the returned id. On disable, that id is
 * used to unsubscribe and is then reset. Confirming the dialog restarts the project through
 * GameManager.
 */
using System.Collections;
using UnityEngine;

namespace _Rainier.Scripts.Managers.StartUp
{
    public class SimpleMessageEventSubscriber : MonoBehaviour
    {
        [SerializeField] private SimpleMessage simpleMessage;

        private int subscriptionID = 0;

        void OnEnable()
        {
            StartCoroutine(SubscribeToMessageBusWhenGameManagerIsAvailable());
        }
        
        private void OnDisable()
        {
            if(GameManager.instance)
                GameManager.instance.simpleMessageBus.Unsubscribe("message/restartMessage", subscriptionID);
            subscriptionID = 0;
        }

        private IEnumerator SubscribeToMessageBusWhenGameManagerIsAvailable()
        {
            while (!GameManager.instance)
            {
                yield return null;
            }

            subscriptionID =
                GameManager.instance.simpleMessageBus.Subscribe(
                    "message/restartMessage",
                    DisplayRestartMessage);
        }

        void DisplayRestartMessage(SimpleMessageContext context)
        {
            // Any open overlays are closed before the message is opened.
            if(OverlayManager.instance)
                OverlayManager.instance.CloseAllOverlays();
            simpleMessage.OpenNewMessage(context.TitleText, context.MessageText, context.ConfirmText, Confirm, null, true);
        }

        void Confirm()
        {
            GameManager.instance.RestartProject();
        }
    }
}
