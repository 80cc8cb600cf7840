/*
 * Builds a test InboxMessageInfo from form inputs. Start copies the default day counts into the
 * input fields, and GenerateInboxMessage reads them back and derives created and expiry times in
 * ticks from the current UTC time. It packs the header, body and optional item award into JSON
 * stored under the "payload" key. The two Action fields let an owner react to sending and closing,
 * and OnClickCloseForm raises the close one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Platform.Sdk.Models.Inbox;
using SharedLogicUtils.source.DataTypes.Inbox;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SendFakeInboxMessageController : MonoBehaviour
{
    [SerializeField] private TextOrDropdownController _messageTitleController = null;

    [SerializeField] private TMP_Text _messageTitlePreview = null;

    [SerializeField] private TextOrDropdownController _messageBodyController = null;
    [SerializeField] private TMP_Text _messageBodyPreview = null;
    [SerializeField] private TMP_InputField _sentDaysAgoText = null;
    [SerializeField] private TMP_InputField _expiresDaysAfterSendingText = null;
    /// <summary>
    /// Shown in the field at Start and used again whenever the field text does not parse as a whole
    /// number.
    /// </summary>
    [SerializeField] private long _expiresDaysAfterSending = 90;
    [SerializeField] private TextOrDropdownController _itemSetAwardController = null;
    /// <summary>
    /// Only copied into the field at Start; unparsable input falls back to 0, not to this value.
    /// </summary>
    [SerializeField] private long _sentDaysAgo = 0;

    public Action<SendFakeInboxMessageController> OnSentMessagesListener;
    public Action<SendFakeInboxMessageController> OnCloseFormListener;

    void Start()
    {
        if (_sentDaysAgoText)
        {
            _sentDaysAgoText.text = _sentDaysAgo.ToString();
        }

        if (_expiresDaysAfterSendingText)
        {
            _expiresDaysAfterSendingText.text = _expiresDaysAfterSending.ToString();
        }
    }

    public InboxMessageInfo GenerateInboxMessage()
    {
        DateTime now = DateTime.UtcNow;
        long createdOnTicks = now.Ticks;

        if (!long.TryParse(_sentDaysAgoText.text, out long sentDaysAgo))
        {
            sentDaysAgo = 0;
        }

        // For example, 3 days gives 3 × 864,000,000,000 = 2,592,000,000,000 ticks, moving creation
        // three days into the past.
        long sentDaysKept = sentDaysAgo * TimeSpan.TicksPerDay;
        createdOnTicks -= sentDaysKept;

        if (!long.TryParse(_expiresDaysAfterSendingText.text, out long expiresDaysAfterSending))
        {
            expiresDaysAfterSending = _expiresDaysAfterSending;
        }

        // Expiry counts from the backdated creation time: sent 3 days ago with 90 days of expiry
        // leaves 87 days from now.
        long expireTicksDelta = expiresDaysAfterSending * TimeSpan.TicksPerDay;
        long sentWithExpireTicks = createdOnTicks + expireTicksDelta;

        Dictionary<string, string> messageData = new Dictionary<string, string>();
        
        // The payload's expiration is the day count, while expiresOn holds absolute ticks.
        InboxDataPayload inboxDataPayload = new InboxDataPayload()
        {
            headerTextId = _messageTitleController.GetData(),
            bodyTextId = _messageBodyController.GetData(),
            expiration = expiresDaysAfterSending,
        };

        // The award action is attached only when the item set text is non-empty, so an empty entry
        // yields a message without an action.
        if (!string.IsNullOrEmpty(_itemSetAwardController.GetData()))
        {
            inboxDataPayload.action = new InboxDataPayloadAction()
            {
                action = InboxDataPayloadAction.Action.awardItem,
                metadata = _itemSetAwardController.GetData()
            };
        }
        
        string serializedInboxDataPayload = JsonConvert.SerializeObject(inboxDataPayload);
        
        messageData["payload"] = serializedInboxDataPayload;

        string recipientId = "this user";
        
        InboxMessageInfo inboxMessageInfo = new InboxMessageInfo()
        {
            recipientId = recipientId,
            messageId = Guid.NewGuid().ToString(),
            createdOn = createdOnTicks,
            expiresOn = sentWithExpireTicks,
            data = messageData,
            senderId = "Some fake sender",
            receivedOn = 0,
            seenOn = 0,
            type = InboxMessageType.Text_UGC,
        };

        return inboxMessageInfo;
    }

    public void OnClickSendMessages()
    {
    }

    public void OnClickCloseForm()
    {
        OnCloseFormListener?.Invoke(this);
    }
}
