/*
 * Shows one message in a modal drawer, either as raw text or as a localization ID with optional
 * format arguments, and SetupForLoc lets the text be re-localized later.
 */
using System;
using LANNOLIX.Localization;
using UnityEngine;

public class SimpleMessageModalOption : ModalDrawerOption
{
    [Serializable]
    public class SimpleMessageSetupData : ModalOptionSetupData
    {
        public enum MessageValueType
        {
            RawText,
            LocId
        }

        public string Message;
        public MessageValueType MessageType;
        public object[] MessageLocArgs;

        /// <summary>
        /// This overload is chosen over the params one when the second argument is a
        /// MessageValueType, and it leaves MessageLocArgs null.
        /// </summary>
        public SimpleMessageSetupData(string message, MessageValueType messageType)
        {
            MessageType = messageType;
            Message = message;
        }

        /// <summary>
        /// With no extra arguments, params passes an empty array rather than null, so Setup still
        /// takes the format path.
        /// </summary>
        public SimpleMessageSetupData(string messageLocID, params object[] messageLocArgs)
        {
            MessageType = MessageValueType.LocId;
            Message = messageLocID;
            MessageLocArgs = messageLocArgs;
        }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.StandardMessage;
        }
    }

    [SerializeField]
    private LocText messageDisplay;

    public override void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
    {
        // Direct cast: setup data of any other type throws InvalidCastException.
        SimpleMessageSetupData simpleData = (SimpleMessageSetupData)setupData;
        if (simpleData.MessageType == SimpleMessageSetupData.MessageValueType.LocId)
        {
            if (simpleData.MessageLocArgs != null)
                messageDisplay.SetTextByIDFormat(simpleData.Message, simpleData.MessageLocArgs);
            else
                messageDisplay.SetTextByID(simpleData.Message);
        }
        else
        {
            messageDisplay.SetTextDirect(simpleData.Message);
        }
    }

    /// <summary>
    /// Does nothing without a messageDisplay; a null or empty resourceId reformats the display's
    /// current resource ID with the new arguments.
    /// </summary>
    public void SetupForLoc(string resourceId, params object[] args)
    {
        if (messageDisplay)
            if (string.IsNullOrEmpty(resourceId))
                messageDisplay.SetTextByIDFormat(messageDisplay.resourceId, args);
            else
                messageDisplay.SetTextByIDFormat(resourceId, args);
    }
}
