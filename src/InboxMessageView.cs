/*
 * Fills one inbox message row from an InboxMessageInfo: header and body by localisation ID, the
 * creation date, an expiry countdown, and either a reward or action icon or a delete button.
 * Message data comes in two shapes. One is a JSON string under a payload key, whose dates are
 * already ticks. The other is a flat string dictionary, whose dates are epoch values converted
 * through the info object. Deletion pauses the overflow inbox's periodic update, asks for
 * confirmation in the generic modal, claims the message on the server, destroys the row on success
 * and refreshes the inbox manager's cache.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LANNOLIX.Localization;
using System;
using Platform.Sdk.Models.Inbox;
using System.Collections;
using LANNOLIX.Coroutines;
using Newtonsoft.Json;
using SharedLogicUtils.source.DataTypes.Inbox;
using System.Collections.Generic;
using RainierClientSDK.source.Inbox;

public class InboxMessageView : MonoBehaviour
{
    #region Designer Variables
    [Header("Designer Variables")]
    [SerializeField] private Vector4 defaultMargin = Vector4.zero;
    [SerializeField] private Vector4 rewardMargin = Vector4.zero;
    #endregion Designer Variables

    #region Internal Variables
    [SerializeField] private TMP_Text _header;
    /// <summary>
    /// Found in Start; when present, the header holds a localisation ID, otherwise the ID text is
    /// shown as it is, as also happens if Populate runs before Start.
    /// </summary>
    private LocText _headerLoc;

    [SerializeField] private TMP_Text _body;
    private LocText _bodyLoc;
    [SerializeField] private TMP_Text _date;
    [SerializeField] private TMP_Text _timer;
    private LocText _timerLoc;

    [SerializeField] private GameObject _deleteButton;
    [SerializeField] private GameObject _imageContainer;

    [SerializeField] private InboxRewardIcon _inboxRewardIconController;

    /// <summary>
    /// Set by Populate according to the data shape and read later in the same call for the date and
    /// the timer.
    /// </summary>
    private bool _convertDatesFromEpochToTicks;
    #endregion Internal Variables

    #region Callbacks
    public Action<InboxMessageView> OnDeleteCallback;
    #endregion Callbacks

    #region Unity Methods
    void Start()
    {
        GatherLocComponents();
    }
    #endregion Unity Methods

    #region Private Methods
    private void GatherLocComponents()
    {
        if (_header) _headerLoc = _header.gameObject.GetComponent<LocText>();
        if (_body) _bodyLoc = _body.gameObject.GetComponent<LocText>();
        if (_timer) _timerLoc = _timer.gameObject.GetComponent<LocText>();
    }
    #endregion Private Methods

    #region Public Properties
    public InboxMessageInfo myInfo { get; set; }
    #endregion Public Properties

    #region Public Methods
    public void Populate(InboxMessageInfo inboxMessageInfo)
    {
        // A null argument re-renders the previously stored info; with nothing stored, Populate
        // returns without changing the view.
        if (inboxMessageInfo != null)
        {
            myInfo = inboxMessageInfo;
        }

        if (myInfo == null) return;

        InboxDataPayload dataPayload = null;

        // Payload form: the whole message is one JSON document and is deserialized directly.
        if (myInfo.data.ContainsKey("payload"))
        {
            _convertDatesFromEpochToTicks = false;
            dataPayload = JsonConvert.DeserializeObject<InboxDataPayload>(myInfo.data["payload"]);
        }
        else
        {
            _convertDatesFromEpochToTicks = true;

            Dictionary<string, string> data = myInfo.data;

            if (data != null)
            {
                string serializedString = JsonConvert.SerializeObject(data);
                string actionString = null;
                bool hasAction = false;
                try
                {
                    InboxDataPayloadAction actionData = null;
                    // The action entry holds JSON of its own, so it is deserialized on its own and
                    // taken out of the map while the rest of the flat map is converted.
                    hasAction = data.TryGetValue("action", out actionString);
                    if (hasAction)
                    {
                        actionData = JsonConvert.DeserializeObject<InboxDataPayloadAction>(actionString);
                        data.Remove("action");
                    }

                    string expirationString = null;
                    if (data.TryGetValue("expiration", out expirationString))
                    {
                        long expiration = 0;
                        // An unparsable expiration leaves the value at 0, so the entry is
                        // rewritten as "0"; a value of "42" stays "42".
                        long.TryParse(expirationString, out expiration);
                        data["expiration"] = string.Format("{0}", expiration);
                    }

                    // Round-trips the flat dictionary through JSON to map its keys onto
                    // InboxDataPayload fields.
                    dataPayload = JsonConvert.DeserializeObject<InboxDataPayload>(JsonConvert.SerializeObject(data));
                    dataPayload.action = actionData;

                    if (hasAction)
                    {
                        // Puts the action entry back so myInfo.data ends as it came in; the catch
                        // block does the same before logging and returning.
                        data["action"] = actionString;
                    }

                }
                catch (Exception e)
                {
                    if (hasAction)
                    {
                        data["action"] = actionString;
                    }
                    Debug.LogException(e);
                    return;
                }
            }
        }

        // A failed flat-form deserialisation returns above, so dataPayload is set here.
        if (_headerLoc)
            _headerLoc.SetTextByID(dataPayload.headerTextId);
        else
            _header.text = dataPayload.headerTextId;

        if (_bodyLoc)
            _bodyLoc.SetTextByID(dataPayload.bodyTextId);
        else
            _body.text = dataPayload.bodyTextId;

        if (_date)
        {
            // A default DateTime is tick 0, so adding the stored ticks gives an absolute time, and
            // ToLocalTime treats that unspecified-kind value as UTC.
            DateTime dt = new DateTime();
            if (_convertDatesFromEpochToTicks)
            {
                dt = dt.AddTicks(myInfo.ConvertCreatedOnFromEpochToTicks());
            }
            else
            {
                dt = dt.AddTicks(myInfo.createdOn);
            }
            dt = dt.ToLocalTime();
            // CurrentCulture is read-only, so a clone is needed before its date separator can be
            // changed; the output is the culture's short-date pattern with dots between the parts.
            var cultureInfo = System.Globalization.CultureInfo.CurrentCulture.Clone() as System.Globalization.CultureInfo;
            cultureInfo.DateTimeFormat.DateSeparator = ".";
            var prettyDate = dt.Date.ToString("d", cultureInfo);
            _date.text = prettyDate;
        }

        bool hasActionViewData = dataPayload.action != null;

        // The icon is populated whenever the container is assigned, even with no action; only the
        // container's visibility depends on the action.
        if (_imageContainer)
        {
            _imageContainer.SetActive(hasActionViewData);
            _inboxRewardIconController.Populate(myInfo, dataPayload);
            _inboxRewardIconController.OnActionPerformed = OnIconActionPerformed;
        }

        if (_deleteButton)
        {
            // Rows with an action hide the delete button, and rows without one show it.
            _deleteButton.gameObject.SetActive(false);
            if (!hasActionViewData)
            {
                _deleteButton.gameObject.SetActive(true);
            }
        }

        if (_timerLoc)
        {
            DateTime dt = new DateTime();

            if (_convertDatesFromEpochToTicks)
            {
                dt = dt.AddTicks(myInfo.ConvertExpiresOnFromEpochToTicks());
            }
            else
            {
                dt = dt.AddTicks(myInfo.expiresOn);
            }
            dt = dt.ToLocalTime();
            DateTime now = DateTime.Now;

            // An expiry at or before now leaves the timer text unchanged.
            if (dt.Ticks > now.Ticks)
            {
                long dayInTicks = 864000000000;
                long differenceInTicks = dt.Ticks - now.Ticks;
                string locIdToUse = "";
                if (differenceInTicks > dayInTicks)
                {
                    locIdToUse = "ui_inbox_expires_in";
                    // Whole days rounded down: 2.5 days left shows 2 through the
                    // ui_inbox_expires_in format, and one day or less uses the expires-today text.
                    long dayCount = (long)Mathf.FloorToInt((float)((float)differenceInTicks / (float)dayInTicks));
                    _timerLoc.SetTextByIDFormat(locIdToUse,
                        new object[1]
                        {
                            dayCount.ToString()
                        });
                }
                else
                {
                    locIdToUse = "ui_inbox_expires_today";
                    _timerLoc.SetTextByID(locIdToUse);
                }
            }

            // The body margin is chosen here, so it only changes when a timer LocText exists.
            _body.margin = hasActionViewData ? rewardMargin : defaultMargin;
        }
    }

    private void OnIconActionPerformed(InboxRewardIcon sender)
    {
        switch (sender.action)
        {
            case InboxDataPayloadAction.Action.Open:
            case InboxDataPayloadAction.Action.Login:
                // Open and Login actions remove the row, and other actions leave it; the check
                // skips a row that is already destroyed.
                if (this && gameObject) Destroy(gameObject);
                break;
        }
    }

    public void OnDeleteButtonClicked()
    {
        // Paused so the inbox list is not refreshed under the open confirmation; both the cancel
        // path and the deletion coroutine release it.
        HUBOverflowInboxController.RequestPauseForPeriodicUpdate(this);

        Button.ButtonClickedEvent yesAction = new Button.ButtonClickedEvent();
        yesAction.AddListener(OnDeleteMessageConfirmed);

        Button.ButtonClickedEvent noAction = new Button.ButtonClickedEvent();
        noAction.AddListener(OnDeleteMessageCanceled);

        ModalPopupSetupData modalData = new ModalPopupSetupData
        (
            "delete_this_message", null,
            new List<BottomButtonSetup>()
            {
                new BottomButtonSetup(true, "Global_No", true, noAction),
                new BottomButtonSetup(true, "Global_Yes", true, yesAction),
            }
        );

        SimpleMessageModalOption.SimpleMessageSetupData msgSetupData = new SimpleMessageModalOption.SimpleMessageSetupData("inbox_deleteconfirm", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer
        (
            modalData,
            new List<ModalDrawerOption.ModalOptionSetupData>()
            {
                msgSetupData
            }
        );
    }

    public void OnDeleteMessageCanceled()
    {
        HUBOverflowInboxController.ReleasePauseForPeriodicUpdate(this);
    }

    public void OnDeleteMessageConfirmed()
    {
        // Started on AnywhereCoroutine rather than on this component, so it keeps running after
        // the row is destroyed partway through.
        AnywhereCoroutine.Instance.StartCoroutine(DoDeletionCoroutine(myInfo));
    }

    private IEnumerator DoDeletionCoroutine(InboxMessageInfo info)
    {
        HUBOverflowInboxController.ReleasePauseForPeriodicUpdate(this);

        if (info != null)
        {
            // Deletion goes through ClaimInboxRewards; errors passed to the callback are dropped,
            // and the task is polled once per frame.
            var task = Inbox.ClaimInboxRewards(info, error => { });

            while (!task.IsCompleted)
            {
                yield return null;
            }

            // Only a completed, non-faulted, successful result fires OnDeleteCallback and destroys
            // the row; otherwise the row stays.
            if (!task.IsFaulted && task.Result != null)
            {
                if (task.Result.success)
                {
                    if (OnDeleteCallback != null) OnDeleteCallback(this);
                    Destroy(gameObject);
                }
            }
        }

        // The cache refresh runs whether or not the deletion succeeded.
        yield return ManagerSingleton<InboxManager>.instance.UpdateCachedMessages();
    }

    public void Cleanup()
    {
        if (_inboxRewardIconController) _inboxRewardIconController.Cleanup();

        // With myInfo cleared, a later Populate(null) returns at once.
        myInfo = null;
    }

    #endregion Public Methods
}
