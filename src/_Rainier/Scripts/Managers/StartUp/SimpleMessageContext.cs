/*
 * Carries the title, body and confirm-button text of a simple message as an immutable value.
 */
namespace _Rainier.Scripts.Managers.StartUp
{
    public readonly struct SimpleMessageContext
    {
        public readonly string MessageText;
        public readonly string TitleText;
        public readonly string ConfirmText;

        /// <summary>
        /// Parameters come title first, unlike the field order.
        /// </summary>
        public SimpleMessageContext(string titleText, string messageText, string confirmText)
        {
            MessageText = messageText;
            TitleText = titleText;
            ConfirmText = confirmText;
        }
    }
}
