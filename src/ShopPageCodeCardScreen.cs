/*
 * Runs the code card screen: codes come in by typing or from QR scans, are checked locally by
 * CardCodeValidator, verified with the server together with every code already listed, and
 * collected into ScannedCardListView. OnQRDecode writes a scanned code into the input field and
 * submits it only when it is valid and differs from what was already there. CallCardValidation
 * then rebuilds the list from the server's reply. OnClickCollectAllButton redeems the whole list,
 * turns the granted invoices into ItemData, and hands them to ClaimActionCoroutine, which hides
 * the progress blocker. Leaving by drag, tab or menu while the list holds codes is stopped by a
 * confirmation modal that clears the list before navigation continues.
 */
using RainierClientSDK.source.Outfitting;
using RainierClientSDK.source.Query;
using System.Threading.Tasks;
using LANNOLIX.Events;
using ItemData = SharedLogicUtils.source.DataTypes.ItemData;
using RainierClientSDK.source.CodeCardRedemption;
using RainierClientSDK.source.CardsInCollection;
using RainierClientSDK.Card;
using RainierClientSDK.Inventory;
using RainierClientSDK.source.DeckService;
using RainierClientSDK.source.DataTypes;
using SharedLogicUtils.source.DataTypes.CodeCardRedemption;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.DataTypes;
using Platform.Sdk;
using Platform.Sdk.Models;
using Platform.Sdk.Models.Commerce;
using SharedLogicUtils.source.DataTypes.Analytics;
using System.Text;
using LANNOLIX.Localization;
using UnityEngine.Serialization;
using LANNOLIX.Coroutines;
using LANNOLIX.Commands;
using LANNOLIX.Extensions;
using LANNOLIXAnywhereCoroutineTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using LANNOLIX.GameSettings;
using Rainier;

// ReSharper disable once CheckNamespace
/// <summary>
/// Unifier screen for the code card workflow. This is used to input code cards and scan QR codes to read them.
///
/// Current design:
///
/// - button to clear active list and input
///
/// - major list UI holding 'items'
///
/// - sticky footer for clear code button
///
/// - camera area for the QR scanner
///
/// - self-mutating input field to aggregate raw characters from the QR scanner and self-apply formatting
///
/// </summary>
public class ShopPageCodeCardScreen : ShopPageSubScreen, IDragDetectionListener, IPageDragManagerUser, IPageDragTabHandler
{
    /// <summary>
    /// Game settings key that OnClickNoScannerPlatformMoreInfoButton looks up at runtime. GetValue
    /// falls back to the literal passed beside it when the key has no value.
    /// </summary>
    private const string NO_SCANNER_LINK = @"ios_redeem_link";

    /// <summary>
    /// Backing field for pageDragManager. Assign through the property so the OnDragChange
    /// subscription moves with it.
    /// </summary>
    private PageDragManager _pageDragManager;

    #region Unity_Value_Fields

    [UnityEngine.SerializeField]
    private TMP_Text _qrDecodeDebugTextField;

    [UnityEngine.SerializeField]
    private ScannedCardListView _scannedCardListView;

    [UnityEngine.SerializeField]
    [_Rainier.Scripts.Decorators.RequiredDecorator("Input field used to collect card codes")]
    private TMP_InputField _scanResultInputField;

    [FormerlySerializedAs("_invalidCodeWarning")]
    [UnityEngine.SerializeField]
    private LocText _codeStatusMessage;

    [UnityEngine.SerializeField]
    private GameObject _emptyListMessage;

    [UnityEngine.SerializeField]
    private GameObject _collectAllButton;

    [UnityEngine.SerializeField]
    private GameObject _cameraStateChangeSpinner;

    [UnityEngine.SerializeField]
    private GameObject _scanningInProgressAnimation;

    [UnityEngine.SerializeField]
    private GameObject _scanningWasValidAnimation;

    [UnityEngine.SerializeField]
    private GameObject _scanningWasInvalidAnimaton;
    #endregion

    #region Fields
    /// <summary>
    /// In Start, these objects are destroyed and the _scanComponents objects are activated. Both
    /// lists are then emptied, so they only matter up to the first Start.
    /// </summary>
    [UnityEngine.SerializeField]
    private List<GameObject> _noScanComponents = new List<GameObject>();

    [UnityEngine.SerializeField]
    private List<GameObject> _scanComponents = new List<GameObject>();

    [UnityEngine.SerializeField]
    private DeviceCameraController _deviceCameraController;

    /// <summary>
    /// Reset after each decode attempt, and again by OnClickClearInputField, so the scanner is
    /// ready to read the next code.
    /// </summary>
    [UnityEngine.SerializeField]
    private QRCodeDecodeController _qrCodeDecodeController;

    // Logic classes for iterating and validating code cards.
    private CardCodeValidator _cardCodeValidator = new CardCodeValidator();

    /// <summary>
    /// The code card screen offers no product collections, so the base class always receives an
    /// empty array.
    /// </summary>
    protected override ShopProductCollection[] allCollections
    {
        get { return new ShopProductCollection[0]; }
    }

    public PageDragManager pageDragManager
    {
        get { return _pageDragManager; }
        // The handler is removed from the old manager before the new one is stored, so one screen
        // never receives drag events from two managers. The Unity bool checks also skip managers
        // that were destroyed.
        set
        {
            if (_pageDragManager)
            {
                _pageDragManager.dragDetection.OnDragChange -= OnDragChange;
            }

            _pageDragManager = value;

            if (_pageDragManager)
            {
                _pageDragManager.dragDetection.OnDragChange += OnDragChange;
            }
        }
    }

    /// <summary>
    /// Sum of drag deltas since the last OnBeginDrag or OnEndDrag, both of which reset it to 0. Its
    /// sign tells OnDragChange which way the page is being pulled.
    /// </summary>
    private float _dragTotal;

    /// <summary>
    /// Adds each drag delta to _dragTotal and maps the total to a direction, using a dead zone of
    /// 30 on either side of zero. When a real drag with a non-empty list crosses that threshold,
    /// the drag is cut short and the leave modal is shown.
    /// </summary>
    public void OnDragChange(float newval)
    {
        _dragTotal += newval;

        // Example: deltas of -12, -10 and -9 add up to -31, so the direction becomes Right. A
        // total of 25 stays None and nothing happens yet.
        LastDragDirection newDirection;

        //right swipe returns negative values
        //left swipe returns positive values
        //min threshhold to begin drag detection
        if (Mathf.Abs(_dragTotal) < 30)
        {
            newDirection = LastDragDirection.None;
        }
        else if (_dragTotal < 0)
        {
            newDirection = LastDragDirection.Right;
        }
        else
        {
            newDirection = LastDragDirection.Left;
        }

        // This runs only while the drag detector reports an active drag and at least one scanned
        // code would be lost. An empty list lets the page drag freely.
        if (newDirection != LastDragDirection.None &&
            pageDragManager.dragDetection.isDragging &&
            _scannedCardListView.count > 0 )
        {
            bool isLeavingCodeCardPage = false;

            if(pageDragManager.currentPage == 0 && newDirection == LastDragDirection.Right)
            {
                isLeavingCodeCardPage = true;
            }
            else if(pageDragManager.currentPage == pageDragManager.pageCount - 1 && newDirection == LastDragDirection.Left)
            {
                isLeavingCodeCardPage = true;
            }
            else
            {
                isLeavingCodeCardPage = true;
            }

            if (isLeavingCodeCardPage)
            {
                // The drag is ended before the modal opens, so the page does not keep sliding
                // while the user decides. OnConfirmExitPageModal performs the page change later if
                // they choose to leave.
                pageDragManager.dragDetection.ForceEndDrag();
                ShowConfirmExitPageModal(newDirection);
            }
        }
    }
    #endregion

    /// <summary>
    /// At most one of the three effect objects is active after this call, and ScanFXAnimation.None
    /// hides all three. The camera spinner is always hidden first, so any result display also ends
    /// a pending camera state change.
    /// </summary>
    private void PlayScanFXAnimations(ScanFXAnimation scanFXAnimation)
    {
        SetCameraStateChangeSpinner(false);

        if (_scanningInProgressAnimation)
        {
            _scanningInProgressAnimation.SetActive(scanFXAnimation == ScanFXAnimation.IsAnalyzing);
        }

        if (_scanningWasValidAnimation)
        {
            _scanningWasValidAnimation.SetActive(scanFXAnimation == ScanFXAnimation.DidSucceed);
        }

        if (_scanningWasInvalidAnimaton)
        {
            _scanningWasInvalidAnimaton.SetActive(scanFXAnimation == ScanFXAnimation.DidFail);
        }
    }

    /// <summary>
    /// Hooks logout so the camera stops, and swaps the no-scan objects for the scan objects. It
    /// then resets the list, the empty message and the status line. The camera failure callback is
    /// wired here, so failures before Start are not reported to this screen.
    /// </summary>
    protected sealed override void Start()
    {
        // Make sure we shut down scanning when the player gets logged out
        if (ManagerSingleton<LoginManager>.instance)
        {
            ManagerSingleton<LoginManager>.instance.OnLoggingOut += OnLoggingOut;
        }

        // Destroy removes these objects for good. Clearing _noScanComponents below leaves no stale
        // references to them.
        foreach (GameObject noScanItem in _noScanComponents)
        {
            Destroy(noScanItem);
        }

        foreach (GameObject scanItem in _scanComponents)
        {
            scanItem.SetActive(true);
        }

        if (_qrDecodeDebugTextField)
        {
            _qrDecodeDebugTextField.gameObject.SetActive(false);
        }

        // make sure our list starts off clean
        _scannedCardListView.Clear();

        // _scannedCardListView above and _emptyListMessage here are used without a null check,
        // unlike most fields, so both must be assigned in the inspector.
        _emptyListMessage.SetActive(true);

        if (_deviceCameraController)
        {
            // Plain assignment replaces any earlier callback on the controller, so only this
            // screen is told about camera failures.
            _deviceCameraController.onCameraFailedToPlay = OnCameraFailedToPlay;
        }

        if (_codeStatusMessage)
        {
            _codeStatusMessage.gameObject.SetActive(true);
            _codeStatusMessage.SetTextDirect(" ");
        }
        _scanComponents.Clear();
        _noScanComponents.Clear();

        if (_codeStatusMessage)
        {
            _codeStatusMessage.gameObject.SetActive(true);
            _codeStatusMessage.SetTextDirect(" ");
        }
    }

    /// <summary>
    /// OnEnable and OnDisable add and remove the same handler, so the formatter is attached exactly
    /// while the screen is enabled and is not added twice when it is re-enabled.
    /// </summary>
    public void OnEnable()
    {
        AddScanResultOnValidateInput();
    }

    public void OnDisable()
    {
        RemoveScanResultOnValidateInput();
    }

    /// <summary>
    /// onValidateInput runs for each typed or inserted character. The char returned by the handler
    /// is what the field inserts, which is how dashes and other formatting get applied.
    /// </summary>
    private void AddScanResultOnValidateInput()
    {
        if (_scanResultInputField)
        {
            _scanResultInputField.onValidateInput += OnCodeInputFieldValueChanged;
        }
    }

    private void RemoveScanResultOnValidateInput()
    {
        if (_scanResultInputField)
        {
            _scanResultInputField.onValidateInput -= OnCodeInputFieldValueChanged;
        }
    }

    /// <summary>
    /// Stops scanning and clears the list, then unsubscribes itself. OnDestroy also unsubscribes,
    /// and removing a handler that is not attached is harmless for C# events.
    /// </summary>
    private void OnLoggingOut()
    {
        ShutDownScanning();

        if (ManagerSingleton<LoginManager>.instance)
        {
            ManagerSingleton<LoginManager>.instance.OnLoggingOut -= OnLoggingOut;
        }
    }

    private void SetCameraStateChangeSpinner (bool isOn)
    {
        if (_cameraStateChangeSpinner)
        {
            _cameraStateChangeSpinner.SetActive(isOn);
        }
    }

    /// <summary>
    /// A new scan session clears any earlier status text. The spinner is turned off in both cases
    /// because the camera has finished changing state.
    /// </summary>
    public void OnQRScanStateChanged(bool isScanning)
    {
        if (isScanning)
        {
            _codeStatusMessage.SetTextDirect(" ");
        }

        if (_cameraStateChangeSpinner)
        {
            SetCameraStateChangeSpinner(false);
        }
    }

    /// <summary>
    /// Receives decoded QR text. Empty text is ignored. Otherwise the text is validated locally and
    /// written into the input field, and a submission starts only when the code is valid and new.
    /// The decoder is reset on every path that gets past the empty check.
    /// </summary>
    public void OnQRDecode(string decoded)
    {
        if (string.IsNullOrEmpty(decoded))
        {
            return;
        }

        CardCodeValidator.ValidationResult validationResult;
        _cardCodeValidator.Validate(decoded, out validationResult);

        // An invalid scan plays the failure effect but does not return. The text is still placed
        // in the input field so the user can see and edit it.
        if (validationResult != CardCodeValidator.ValidationResult.Valid)
        {
            _qrCodeDecodeController.Reset();
            PlayScanFXAnimations(ScanFXAnimation.DidFail);
        }

        if (_qrDecodeDebugTextField)
        {
            _qrDecodeDebugTextField.gameObject.SetActive(true);
            _qrDecodeDebugTextField.text = "Decoded : " + decoded;
        }

        // The field text is compared before and after assignment. A scanner that keeps reporting
        // the same code therefore triggers only one submission until the field changes.
        var startingCode = _scanResultInputField.text;

        _scanResultInputField.text = decoded;

        var codeChanged = startingCode != _scanResultInputField.text;

        // Example: scanning a valid code into an empty field submits it. Scanning the same code
        // again leaves codeChanged false, so nothing is resent.
        if (validationResult == CardCodeValidator.ValidationResult.Valid &&
                    codeChanged)
        {
                                 OnClickSubmitButton();
        }

        // Reset once more after a possible submit, so the next frame is decoded as a fresh code.
        if (_qrCodeDecodeController)
        {
            _qrCodeDecodeController.Reset();
        }



    }

    /// <summary>
    /// This is used to modify the effective input by inserting additional characters such as dashes.
    ///
    /// That logic itself is encapsulated into CardCodeValidator.
    /// </summary>
    /// <param name="curText">Contents of the input box.</param>
    /// <param name="caretPosition">Postion of the caret, used to add a replacement character to
    /// that  empty space to the left.</param>
    /// <param name="addedChar">The new character being aggregated for parsing.</param>
    /// <returns></returns>
    public char OnCodeInputFieldValueChanged(string curText, int caretPosition, char addedChar)
    {
        // The field's current text, caret position and new character go to the shared validator.
        // Its returned character replaces addedChar in the field.
        return CardCodeValidator.OnCodeInputFieldValidate(curText, caretPosition, addedChar);
    }

    /// <summary>
    /// Operations to be performed when the list is updated due to a new card having been added.
    /// </summary>
    public void OnListUpdated()
    {
        // Shows the empty-list message and disables the collect-all button together, based only on
        // the current count. Missing references are skipped.
        if (_scannedCardListView)
        {
            bool isListEmpty = _scannedCardListView.count == 0;

            if (_emptyListMessage)
            {
                _emptyListMessage.SetActive(isListEmpty);
            }

            if (_collectAllButton)
            {
                var button = _collectAllButton.GetComponent<Button>();

                if (button)
                {
                    // Setting both enabled and interactable means an empty list leaves the button
                    // neither clickable nor drawn as active.
                    button.enabled = !isListEmpty;
                    button.interactable = !isListEmpty;
                }
            }
        }
    }

    /// <summary>
    /// Called by UI when attempting submission via input or as the result of valid and complete input from the QR scanner.
    /// </summary>
    public void OnClickSubmitButton()
    {
        // Runs on the shared AnywhereCoroutine runner rather than on this component.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(CallCardValidation());
    }

    /// <summary>
    /// Validates the input locally, then asks the server to verify the whole list plus the new
    /// code. It picks the server's verdict for the new code and updates the status text and
    /// effects. On success it rebuilds the list with the fresh statuses of every code. The
    /// one-second wait comes first, so the field text is read after it, not at the click.
    /// </summary>
    private IEnumerator CallCardValidation()
    {
        // Play the analyzing animation immediately, without depending on validation/server timing.
        PlayScanFXAnimations(ScanFXAnimation.IsAnalyzing);

        // Brief pause so the analyzing animation can play a visible moment
        // even if validation resolves almost immediately.
        yield return new WaitForSeconds(1.0f);

        // NormalizeCode keeps only letters and digits and uppercases them, so "ab-12 c" becomes
        // "AB12C". The same form is used for matching server results.
        string normalizedClientCode = NormalizeCode(_scanResultInputField.text);
        CardCodeValidator.ValidationResult clientSideValidationResult;
        _cardCodeValidator.Validate(normalizedClientCode, out clientSideValidationResult);

        // The list is capped at 10 codes here. At 10 or more, this whole branch is skipped and the
        // else branch reports a full list.
        if (clientSideValidationResult == CardCodeValidator.ValidationResult.Valid && _scannedCardListView.count < 10)
        {
            // Every code already listed is sent again with the new one, because the list is
            // rebuilt from this response below.
            var couponCodes = new List<string>();
            foreach (var itemData in _scannedCardListView.GetItemDataCopy())
            {
                couponCodes.Add(itemData.decodedQRString);
            }

            couponCodes.Add(normalizedClientCode);

            VerifyCouponsRequest request = new VerifyCouponsRequest();
            request.locale = LocalizationManager.Instance.GetCurrentLanguage();
            request.couponCodes = couponCodes;

            var verifyCouponTask = CodeCardRedemption.VerifyCodeCards(request);

            if (verifyCouponTask == null)
            {
                yield break;
            }

            // Polls the task once per frame instead of blocking the main thread. The result is
            // read only after IsCompleted is true.
            while (verifyCouponTask != null && !verifyCouponTask.IsCompleted)
            {
                yield return null;
            }

            VerifyResponse verifyCodeResult = verifyCouponTask.Result;

            if (verifyCodeResult == null)
            {
                // shouldn't happen
                yield break;
            }

            // Starts as ServerError, so a reply that is not DONE, or one with no entry matching
            // the new code, ends up on the failure path.
            var serverValidationStatus = VerifyResponse.Validation.ServerError;

            if (verifyCodeResult.status == Status.DONE)
            {
                var successResponse = verifyCodeResult.successResponse;

                if (successResponse?.couponResults != null)
                {
                    // Only entries whose code normalizes to the submitted code set the status. If
                    // several match, the last one wins.
                    for (int e = 0; e < successResponse.couponResults.Count; e++)
                    {
                        var data = successResponse.couponResults[e];
                        if (data == null)
                        {
                            continue;
                        }

                        CardCodeValidator.ValidationResult validationResult;
                        //have to validate in case the server returned an error code
                        _cardCodeValidator.Validate(data.couponCode, out validationResult);

                        if (!AreCodesEqualWhenNormalized(normalizedClientCode, data.couponCode))
                        {
                            continue;
                        }

                        serverValidationStatus = verifyCodeResult.GetValidationStatus(data);
                    }
                }
            }
            else if (verifyCodeResult.errorResponse != null)
            {
                // A non-DONE reply whose first error has code 23018 opens a raw-text modal. Any
                // other error only takes the generic failure path below.
                if (verifyCodeResult.errorResponse?.FirstError != null &&
                    verifyCodeResult.errorResponse.FirstError.code == 23018)
                {
                    var setupData = new ModalPopupSetupData(
                        "global_error",
                        null,
                        new List<BottomButtonSetup>()
                        {
                            new BottomButtonSetup(true, "global_ok", true)
                        },
                        new AuxiliaryButtonSetup(false, null, null, null),
                        ModalElementContainer.BlockerState.CLOSE,
                        CommonPopupSettings.PopupWidth);

                    var options = new SimpleMessageModalOption.SimpleMessageSetupData(
                        "Only Logged In Users Can Redeem Codes",
                        SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText);

                    ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
                        setupData,
                        new List<ModalDrawerOption.ModalOptionSetupData>() { options });
                }
            }

            // Holds its default unless verification succeeds, and the switch below is reached only
            // after success. So NullOrEmptyInput here never reflects a skipped CanAddCode call.
            ScannedCardListView.CanAddCodeResult localCanAddResult = ScannedCardListView.CanAddCodeResult.NullOrEmptyInput;
            var isValid = false;
            if (serverValidationStatus == VerifyResponse.Validation.Valid)
            {
                isValid = true;
                _codeStatusMessage.SetTextByID("coderedemption_status_scanned");
                // The list view classifies the code, for example as already present or list full.
                // Only DoesNotContainCode leads to the rebuild below.
                _scannedCardListView.CanAddCode(normalizedClientCode, out localCanAddResult);
                // The input is cleared and refocused as soon as the server accepts the code,
                // whether or not it is then added to the list.
                ClearCodeInputField();
                PlayScanFXAnimations(ScanFXAnimation.DidSucceed);
            }
            else
            {
                PlayScanFXAnimations(ScanFXAnimation.DidFail);

                var responseMatched = false;

                // The message shown is the server's localizedError for the matching entry, with
                // the last match winning. If no entry matches, the generic invalid-code text is
                // used.
                if (verifyCodeResult.successResponse?.couponResults != null)
                {
                    foreach (CouponStatusData data in verifyCodeResult.successResponse.couponResults)
                    {
                        if (!AreCodesEqualWhenNormalized(normalizedClientCode, data.couponCode))
                        {
                            continue;
                        }

                         responseMatched = true;
                        _codeStatusMessage.SetTextDirect(data.localizedError);
                    }
                }

                if (!responseMatched)
                {
                    _codeStatusMessage.SetTextByID("coderedemption_status_validate_invalid");
                }
            }

            // Failures stop here. The list is changed only when the server accepted the new code.
            if (!isValid)
            {
                yield break;
            }

            // Each CanAddCode result other than DoesNotContainCode only sets a status message and
            // leaves the list as it is.
            switch (localCanAddResult)
            {
                case ScannedCardListView.CanAddCodeResult.DoesNotContainCode:
                    {
                        // An empty result list gives nothing to rebuild from, so the current list
                        // is left untouched.
                        if (verifyCodeResult.successResponse?.couponResults == null ||
                            verifyCodeResult.successResponse.couponResults.Count <= 0)
                        {
                            yield break;
                        }

                        // Preserve existing scanned cards and only append the new verified history item.
                        List<ScannedCardItemData> previousItems = _scannedCardListView.GetItemDataCopy();

                        // Server results keyed by normalized code, so list entries match whatever
                        // punctuation or case they were stored with.
                        var responseByNormalizedCode = new Dictionary<string, CouponStatusData>();
                        if (verifyCodeResult.successResponse?.couponResults != null)
                        {
                            for (int r = 0; r < verifyCodeResult.successResponse.couponResults.Count; r++)
                            {
                                CouponStatusData item = verifyCodeResult.successResponse.couponResults[r];
                                if (item != null)
                                {
                                    // Null entries are skipped. Two entries that normalize to the
                                    // same key keep the later one.
                                    responseByNormalizedCode[NormalizeCode(item.couponCode)] = item;
                                }
                            }
                        }

                        // The list is emptied and refilled in its previous order. An old entry
                        // with no matching server result is dropped.
                        _scannedCardListView.Clear();

                        int previousItemCount = previousItems.Count;
                        // Example: the list holds "ab-12" and the server returns "AB12" and
                        // "CD34", where "CD34" is the new code. "ab-12" is re-added with the AB12
                        // status, and CD34 is appended below.
                        for (int index = 0; index < previousItemCount; index++)
                        {
                            ScannedCardItemData previousItem = previousItems[index];
                            string normalizedKey = NormalizeCode(previousItem.decodedQRString);

                            if (!responseByNormalizedCode.TryGetValue(normalizedKey, out CouponStatusData matchedEntry))
                            {
                                continue;
                            }

                            _scannedCardListView.AddItemData(
                                new ScannedCardItemData(previousItem.decodedQRString, matchedEntry));

                            // The entry is removed once used, so a duplicate in the list cannot
                            // reuse it. This also keeps the new code's entry available for the
                            // lookup below.
                            responseByNormalizedCode.Remove(normalizedKey);
                        }

                        // normalizedClientCode is already in normalized form, so it can be used
                        // directly as a key. If its entry was used up by an old list item with the
                        // same code, nothing is appended.
                        if (!responseByNormalizedCode.TryGetValue(normalizedClientCode, out CouponStatusData latestEntry))
                        {
                            yield break;
                        }

                        _scannedCardListView.AddItemData(
                                new ScannedCardItemData(normalizedClientCode, latestEntry));
                        break;
                    }
                case ScannedCardListView.CanAddCodeResult.ContainsCode:
                    _codeStatusMessage.SetTextByID("coderedemption_input_already_added");
                    break;
                case ScannedCardListView.CanAddCodeResult.InvalidCodeInput:
                    _codeStatusMessage.SetTextByID("coderedemption_status_validate_invalid");
                    break;
                case ScannedCardListView.CanAddCodeResult.NullOrEmptyInput:
                    _codeStatusMessage.SetTextByID("coderedemption_input_emptycode");
                    break;
                case ScannedCardListView.CanAddCodeResult.ListIsFull:
                    _codeStatusMessage.SetTextByID("coderedemption_input_list_full");
                    break;
                default:
                    break;
            }
        }
        else
        {
            // Checks run in a fixed order: a full list first, then an empty field, then any other
            // local validation failure. All three play the failure effect.
            if (_scannedCardListView.count >= 10)
            {
                _codeStatusMessage.SetTextByID("coderedemption_input_list_full");
            }
            else if (string.IsNullOrEmpty(_scanResultInputField.text))
            {
                _codeStatusMessage.SetTextByID("coderedemption_input_emptycode");
            }
            else
            {
                _codeStatusMessage.SetTextByID("coderedemption_status_validate_invalid");
            }

            PlayScanFXAnimations(ScanFXAnimation.DidFail);
        }
    }

    /// <summary>
    /// Example: "ab-12" and "AB12" both normalize to "AB12", so they compare equal.
    /// </summary>
    private bool AreCodesEqualWhenNormalized(string clientSubmittedCode, string serverReturnedCode)
    {
        var submitted = NormalizeCode(clientSubmittedCode);
        var fromServer = NormalizeCode(serverReturnedCode);
        return submitted.Equals(fromServer);
    }

    /// <summary>
    /// One builder is reused by every NormalizeCode call to avoid new allocations. ToString copies
    /// the result before the next Clear, so back-to-back calls do not interfere.
    /// </summary>
    private StringBuilder normalizedCodeBuilder = new StringBuilder();
    /// <summary>
    /// Drops every character that is not a letter or digit and uppercases the rest. An empty string
    /// gives an empty result, and a null string throws on code.Length.
    /// </summary>
    private string NormalizeCode(string code)
    {
        normalizedCodeBuilder.Clear();

        for (int i = 0; i < code.Length; i++)
        {
            char c = code[i];
            if (Char.IsLetterOrDigit(c))
            {
                normalizedCodeBuilder.Append(Char.ToUpper(c));
            }
        }
        return normalizedCodeBuilder.ToString();
    }

    /// <summary>
    /// Resets the decoder, the input field, the status line and the scan effects. It does not touch
    /// the scanned list.
    /// </summary>
    public void OnClickClearInputField()
    {
        if (_qrCodeDecodeController)
        {
            _qrCodeDecodeController.Reset();
        }

        ClearCodeInputField();

        if (_codeStatusMessage)
        {
            _codeStatusMessage.SetTextDirect(" ");
        }

        PlayScanFXAnimations(ScanFXAnimation.None);
    }

    /// <summary>
    /// After clearing, the field is selected and activated so the user can type the next code right
    /// away.
    /// </summary>
    private void ClearCodeInputField()
    {
        if (_scanResultInputField)
        {
            _scanResultInputField.text = "";
            _scanResultInputField.Select();
            _scanResultInputField.ActivateInputField();
        }
    }

    /// <summary>
    /// Redeems every listed code in one request, gathers the granted items and currencies, and
    /// passes them to ClaimActionCoroutine. Progress is shown with the popup blocker. The blocker
    /// is hidden here unless it was handed off with items to claim.
    /// </summary>
    private IEnumerator RedeemCodesFromList()
    {
        var shouldHideSpinnerAfterCompletion = true;

        // Main hub currency displays stop auto-updating so balances do not change before the
        // reward overlay. The claim callback and CanNavigateAway turn auto-update back on.
        var currencyDisplays = CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub");

        if (currencyDisplays != null)
        {
            foreach(var display in currencyDisplays)
            {
                if (display != null)
                {
                    display.AllowAutoUpdate = false;
                }
            }
        }

        ManagerSingleton<RainierManager>.instance.popupBlocker.Show(new ClickBlocker.ShowParam
        {
            style = ClickBlocker.Style.PROGRESS_INDETERMINANT,
            locIdForHeader = "coderedemption_text_redeemingloader"
        });

        // A copy of the list is read, so clearing the view later does not change the codes being
        // redeemed.
        List<ScannedCardItemData> scannedCardItemData = _scannedCardListView
            ? _scannedCardListView.GetItemDataCopy()
            : null;

        if (scannedCardItemData != null)
        {
            var codes = new List<string>();
            for (int i = 0; i < scannedCardItemData.Count; i++)
            {
                var item = scannedCardItemData[i];

                // Null items and empty codes are left out of the request.
                if (item != null && !string.IsNullOrEmpty(item.decodedQRString))
                {
                    codes.Add(item.decodedQRString);
                }
            }

            RedeemCouponsRequest redeemRequest = new RedeemCouponsRequest();
            redeemRequest.locale = LocalizationManager.Instance.GetCurrentLanguage();
            redeemRequest.couponCodes = codes;

            // The error callback does nothing. Success or failure is decided from the finished
            // task and its status instead.
            var task = CodeCardRedemption.RedeemCodeCards(redeemRequest,
                (Platform.Sdk.Models.ErrorResponse err) => { });

            while (task != null && !task.IsCompleted)
            {
                yield return null;
            }

            RedeemResponse response = null;

            // A faulted task leaves response null, which leads to the error modal with an empty
            // message.
            if (task != null && !task.IsFaulted)
            {
                response = task.Result;
            }

            if (response != null && response.status == Status.DONE)
            {
                var redemptionInvoices = new List<ItemGrantInvoiceInfo>();
                var redeemCouponsResponse = response.successResponse;

                if (redeemCouponsResponse != null)
                {
                    // Only results that carry an invoice contribute items. Results without one are
                    // ignored.
                    for (int index = 0; index < redeemCouponsResponse.redeemCouponResults.Count; ++index)
                    {
                        var data = redeemCouponsResponse.redeemCouponResults[index];

                        if (data.invoice != null) redemptionInvoices.Add(data.invoice);
                    }

                    // List to hold an aggregation of all items granted by the redemption invoices of this transaction.
                    var listItemData = new List<ItemData>();

                    // Each invoice can grant inventory items and currencies. A missing detail is
                    // treated as empty lists, so that invoice adds nothing.
                    foreach (ItemGrantInvoiceInfo redemptionInvoice in redemptionInvoices)
                    {
                        var detail = redemptionInvoice.GetInvoiceDetails();

                        var fromInventory = detail != null ? detail.grantInventoryItems : new List<ItemGrantInvoiceItem>();

                        for (int index = 0; index < fromInventory.Count; ++index)
                        {
                            var item = fromInventory[index];
                            if (item != null)
                            {
                                var hi = item.hi;
                                var lo = item.lo;
                                var quantity = item.quantity;

                                // The item's hi and lo values are turned into a GUID by
                                // QueryUtils.ItemAmountToGuid before the item data is looked up.
                                var itemPackage = CodeCardRedemption.TryGetItemDataFromGuid(RainierClientSDK.source.Query.QueryUtils.ItemAmountToGuid(hi, lo),
                                    quantity,
                                    (SharedLogicUtils.DataTypes.ErrorResponse err) => { });

                                // Items whose lookup did not finish with DONE are left out of the
                                // reward list.
                                if (itemPackage != null && itemPackage.status == CodeCardRedemption.ItemInfo.Status.DONE)
                                {
                                    var itemData = itemPackage.itemData;

                                    listItemData.Add(itemData);
                                }
                            }
                        }

                        var fromCurrency = detail != null
                            ? detail.grantCurrency
                            : new List<ItemGrantInvoiceCurrency>();

                        // Each currency grant becomes a currency ItemData built from its name and
                        // quantity.
                        for (int index = 0; index < fromCurrency.Count; ++index)
                        {
                            var item = fromCurrency[index];
                            if (item != null)
                            {
                                listItemData.Add(CodeCardRedemption.GetCurrencyItemData(item.name, item.quantity));
                            }
                        }
                    }

                    // We want to check booster state BEFORE we show the reward modal
                    // This lets us know we need to hide the spinner or extend the spinner
                    // until after booster animations finish
                    yield return CheckForUnopenedBoosters();

                    // When there are rewards, ClaimActionCoroutine takes over hiding the blocker,
                    // so this coroutine must not hide it too.
                    if (listItemData.Count > 0)
                    {
                        shouldHideSpinnerAfterCompletion = false;
                        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ClaimActionCoroutine(listItemData.ToArray()));
                    }
                }
                // clearing after each redeem is intended design
                _scannedCardListView.Clear();
            }
            else
            {
                // A non-DONE or failed redemption shows the first error's text in a modal and
                // keeps the list, so the user can try again.
                string errorString = "";

                if (response != null && response.errorResponse != null && response.errorResponse.FirstError != null)
                {
                    errorString = response.errorResponse.FirstError.ToString();
                }

                var setupData = new ModalPopupSetupData(
                    "global_error",
                    null,
                    new List<BottomButtonSetup>()
                    {
                        new BottomButtonSetup(true, "global_ok", true)
                    },
                    new AuxiliaryButtonSetup(false, null, null, null),
                    ModalElementContainer.BlockerState.CLOSE,
                    CommonPopupSettings.PopupWidth);

                var options = new SimpleMessageModalOption.SimpleMessageSetupData(
                    errorString,
                    SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText);

                ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
                    setupData,
                    new List<ModalDrawerOption.ModalOptionSetupData>() { options });
            }
        }

        // True when there was no list view, redemption failed, or nothing was granted.
        if (shouldHideSpinnerAfterCompletion)
        {
            ManagerSingleton<RainierManager>.instance.popupBlocker.Hide();
        }
    }

    /// <summary>
    /// Requests the user's unopened boosters and waits until the request has completed.
    /// </summary>
    private IEnumerator CheckForUnopenedBoosters()
    {
        // Advances one frame at a time until the booster request completes, so callers that yield
        // on this coroutine wait for it. The empty error callback means a failed request still
        // lets the caller continue.
        var boosters = new Dictionary<string, int>();
        var getBoosters = InventoryService.GetBoostersAsync(boosters, (errorResponse) => { });

        while (!getBoosters.IsCompleted)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Entry point for the collect-all button. Redemption runs as a coroutine on the shared runner.
    /// </summary>
    public void OnClickCollectAllButton()
    {
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(RedeemCodesFromList());
    }

    public void OnClickBoosterOdds()
    {
        BoosterDropRatesScreenController.GoToBoosterOddsWebsite();
    }

    /// <summary>
    /// Leave modal used by CanNavigateAway. Stay has no listener and only closes the modal. Leave
    /// clears the screen and then runs the caller's navigation action.
    /// </summary>
    private void ShowConfirmExitPageModal(Action completeNavigation)
    {
        var buttonEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
        buttonEvent.AddListener(MakeConfirmExitPageModalConfirmation(completeNavigation));

        var setupData = new ModalPopupSetupData(
            "leaving_question",
            null,
            new List<BottomButtonSetup>()
            {
                new BottomButtonSetup(true, "global_stay", true),
                new BottomButtonSetup(true, "global_leave", true, buttonEvent)
            },
            new AuxiliaryButtonSetup(false, null, null, null),
            ModalElementContainer.BlockerState.CLOSE,
            CommonPopupSettings.PopupWidth);

        var options = new SimpleMessageModalOption.SimpleMessageSetupData(
            "codecard_not_collected",
            SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
            setupData,
            new List<ModalDrawerOption.ModalOptionSetupData>() { options });
    }

    /// <summary>
    /// Runs when the user picks Leave. The list and input are cleared before completeNavigation, so
    /// the screen is empty by the time navigation continues.
    /// </summary>
    private UnityAction MakeConfirmExitPageModalConfirmation(Action completeNavigation)
    {
        return () =>
               {
                   if (_scannedCardListView)
                   {
                       _scannedCardListView.Clear();
                   }
                   OnClickClearInputField();
                   completeNavigation();
               };
    }

    /// <summary>
    /// Leave modal used for tab presses. It has the same layout as the other leave modals, and the
    /// Leave action also runs defaultTabAction after clearing.
    /// </summary>
    private void ShowConfirmExitPageModal(PageDragTab oldTab, PageDragTab newTab, Action completeNavigation)
    {
        var buttonEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
        buttonEvent.AddListener(MakeConfirmExitPageModalConfirmation(oldTab, newTab, completeNavigation));

        var setupData = new ModalPopupSetupData(
            "leaving_question",
            null,
            new List<BottomButtonSetup>()
            {
                new BottomButtonSetup(true, "global_stay", true),
                new BottomButtonSetup(true, "global_leave", true, buttonEvent)
            },
            new AuxiliaryButtonSetup(false, null, null, null),
            ModalElementContainer.BlockerState.CLOSE,
            CommonPopupSettings.PopupWidth);

        var options = new SimpleMessageModalOption.SimpleMessageSetupData(
            "codecard_not_collected",
            SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
            setupData,
            new List<ModalDrawerOption.ModalOptionSetupData>() { options });
    }

    /// <summary>
    /// Clears the list and input, then continues the tab switch by calling completeNavigation.
    /// </summary>
    private UnityAction MakeConfirmExitPageModalConfirmation(PageDragTab oldTab, PageDragTab newTab, Action completeNavigation)
    {
        return () =>
               {
                   if (_scannedCardListView)
                   {
                       _scannedCardListView.Clear();
                   }
                   OnClickClearInputField();
                   completeNavigation();
               };
    }

    /// <summary>
    /// Leave modal for a cancelled drag. The Leave action carries the drag direction, so the page
    /// change can be replayed after confirmation.
    /// </summary>
    private void ShowConfirmExitPageModal(LastDragDirection lastDragDirection)
    {
        var buttonEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
        buttonEvent.AddListener(MakeConfirmExitPageModalConfirmation(lastDragDirection));

        var setupData = new ModalPopupSetupData(
            "leaving_question",
            null,
            new List<BottomButtonSetup>()
            {
                new BottomButtonSetup(true, "global_stay", true),
                new BottomButtonSetup(true, "global_leave", true, buttonEvent)
            },
            new AuxiliaryButtonSetup(false, null, null, null),
            ModalElementContainer.BlockerState.CLOSE,
            CommonPopupSettings.PopupWidth);

        var options = new SimpleMessageModalOption.SimpleMessageSetupData(
            "codecard_not_collected",
            SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

        ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
            setupData,
            new List<ModalDrawerOption.ModalOptionSetupData>() { options });
    }

    /// <summary>
    /// Clears the screen, then moves one page in the direction the user was dragging.
    /// </summary>
    private UnityAction MakeConfirmExitPageModalConfirmation(LastDragDirection lastDragDirection)
    {
        return () =>
               {
                   if (_scannedCardListView)
                   {
                       _scannedCardListView.Clear();
                   }
                   OnClickClearInputField();
                   OnConfirmExitPageModal(lastDragDirection);
               };
    }

    /// <summary>
    /// Left moves to currentPage - 1 and Right to currentPage + 1. Example: on page 2, a negative
    /// drag total gives Right, and confirming sets page 3. None does nothing.
    /// </summary>
    private void OnConfirmExitPageModal(LastDragDirection lastDragDirection)
    {
        switch(lastDragDirection)
        {
            case LastDragDirection.Left:
                pageDragManager.SetMainPage(pageDragManager.currentPage - 1);
                break;
            case LastDragDirection.Right:
                pageDragManager.SetMainPage(pageDragManager.currentPage + 1);
                break;
            default:
                break;
        }
    }


    #region IDragDetectionListener
    /// <summary>
    /// The drag total restarts at every drag start and end, so deltas from one gesture never carry
    /// into the next.
    /// </summary>
    public void OnBeginDrag()
    {
        _dragTotal = 0;
    }

    public void OnEndDrag()
    {
        _dragTotal = 0;
    }

    public void OnDragLeftAction()
    {

    }

    public void OnDragRightAction()
    {

    }
    #endregion

    #region IPageDragTransitionListener
    public void OnTransitionComplete()
    {

    }

    /// <summary>
    /// After the base content loads, the camera is started if it is not already playing. The
    /// spinner stays on until the scan state callback, a camera failure, or a scan effect turns it
    /// off.
    /// </summary>
    public override IEnumerator LoadContent()
    {
        yield return base.LoadContent();

        if (!_deviceCameraController.isPlaying)
        {
            SetCameraStateChangeSpinner(true);
            _deviceCameraController.ToggleScanner();
        }
    }

    /// <summary>
    /// Runs the base unload first, then stops the camera and decoder and clears all scan state.
    /// </summary>
    public override IEnumerator UnloadContent()
    {
        yield return base.UnloadContent();

        ShutDownScanning();
    }

    /// <summary>
    /// Shared teardown for unload, logout and destroy. It stops the camera and decoder, clears the
    /// input and list, and hides every scan effect. Each reference is null-checked, so it is also
    /// safe to call during destruction.
    /// </summary>
    private void ShutDownScanning()
    {
        OnClickClearInputField();

        if (_deviceCameraController)
        {
            _deviceCameraController.StopWork();
        }

        if (_qrCodeDecodeController)
        {
            _qrCodeDecodeController.StopWork();
        }

        if (_scannedCardListView)
        {
            _scannedCardListView.Clear();
        }

        if (_emptyListMessage)
        {
            _emptyListMessage.SetActive(true);
        }

        if (_qrDecodeDebugTextField)
        {
            _qrDecodeDebugTextField.text = "";
        }
        if (_scanningInProgressAnimation)
        {
            _scanningInProgressAnimation.SetActive(false);
        }

        if (_scanningWasValidAnimation)
        {
            _scanningWasValidAnimation.SetActive(false);
        }

        if (_scanningWasInvalidAnimaton)
        {
            _scanningWasInvalidAnimaton.SetActive(false);
        }
    }

    public void OnReturnTransitionComplete()
    {

    }
    #endregion

    #region IPageDragTabHandler
    /// <summary>
    /// Returning true tells the tab system this screen will handle the press itself, by showing the
    /// modal. The tab's default action then runs only if the user chooses Leave.
    /// </summary>
    public bool WillHandleTabPress(PageDragTab previousTab, PageDragTab newlyPressedTab, Action defaultTabAction)
    {
        if (_scannedCardListView && _scannedCardListView.count > 0)
        {
            //show modal
            ShowConfirmExitPageModal(previousTab, newlyPressedTab, defaultTabAction);
            return true;
        }
        else
        {
            //don't stop navigation
            return false;
        }
    }
    #endregion

    /// <summary>
    /// The spinner is turned on now, and the camera toggle runs after a frame has passed, so the
    /// spinner is already active before the toggle starts.
    /// </summary>
    public void OnClickCameraToggle()
    {
        SetCameraStateChangeSpinner(true);
        AnywhereCoroutine.Instance
                         .YieldForFrame(true)
                         .ThenExecute(Command.Obtain(this, (self) =>
                         {
                             self._deviceCameraController.ToggleScanner();
                         }));
    }

    /// <summary>
    /// Returns true only when the list view exists and is empty. Otherwise it shows the leave
    /// modal, returns false, and leaves defaultAction for the modal's Leave button.
    /// </summary>
    public override bool CanNavigateAway(MainMenuNavigation navigation, Action defaultAction)
    {
        // Auto-update is turned back on for the hub currency displays on every navigation check,
        // undoing the pause set in RedeemCodesFromList.
        foreach (var display in CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"))
        {
            display.AllowAutoUpdate = true;
        }

        if (_scannedCardListView && _scannedCardListView.count == 0)
        {
            return true;
        }
        else
        {
            ShowConfirmExitPageModal(defaultAction);
            return false;
        }
    }

    /// <summary>
    /// Opens the help page whose address comes from game settings, falling back to the built-in
    /// default when the key is unset.
    /// </summary>
    public void OnClickNoScannerPlatformMoreInfoButton()
    {
        Application.OpenURL(ManagerSingleton<GameSettingsEndpoint>.instance.GetValue(NO_SCANNER_LINK, "https://sso.example/sso/login"));
    }

    /// <summary>
    /// Shows the item granting overlay for the redeemed rewards and waits for it to finish. It then
    /// hides the blocker that RedeemCodesFromList left showing and clears the status line. The
    /// booster check runs at the end whether or not itemData was null.
    /// </summary>
    IEnumerator ClaimActionCoroutine(ItemData[] itemData)
    {
        if (itemData != null)
        {
            // The command passed to the overlay refreshes each hub currency display and turns its
            // auto-update back on, so balances update as part of the reward flow.
            var task = ManagerSingleton<OverlayManager>.instance.contentItemGrantingOverlay.ActivateAsync(itemData, "Global_Loading", ActionGroupType.REDEEM_CODE, null, Command.Obtain(() => {
                long initialMoney, finalMoney, amountChanged;
                foreach (var dis in CurrencyDisplay.GetCurrencyDisplaysByGroup("mainHub"))
                {
                    RainierClientSDK.source.CodeCardRedemption.CodeCardRedemption.TryGetCurrencyDifferenceSinceRedemption(dis.currencyType, out initialMoney, out finalMoney, out amountChanged);
                    dis.UpdateCurrencyAmount();
                    dis.AllowAutoUpdate = true;
                }
                }));
            // Polled once per frame. The blocker stays up until the overlay task completes.
            while (!task.IsCompleted)
                yield return null;

            ManagerSingleton<RainierManager>.instance.popupBlocker.Hide();

            _codeStatusMessage.SetTextDirect(" ");
        }

        yield return CheckForUnopenedBoosters();
    }

    /// <summary>
    /// Stops scanning and removes the logout handler, so the login manager does not keep calling
    /// into a destroyed screen.
    /// </summary>
    private void OnDestroy()
    {
        ShutDownScanning();

        if (ManagerSingleton<LoginManager>.instance)
        {
            ManagerSingleton<LoginManager>.instance.OnLoggingOut -= OnLoggingOut;
        }
    }

    /// <summary>
    /// Every failure hides the spinner. Only missing permission and missing cameras show a modal,
    /// each with its own localized title and message. Any other reason is silent.
    /// </summary>
    private void OnCameraFailedToPlay(DeviceCameraController sender, DeviceCameraController.CameraFailReason cameraFailReason)
    {
        SetCameraStateChangeSpinner(false);

        if (cameraFailReason == DeviceCameraController.CameraFailReason.NoStartingPermissions)
        {
            var setupData = new ModalPopupSetupData(
                "coderedemption_modal_nocamerapermissiontitle",
                null,
                new List<BottomButtonSetup>()
                {
                    new BottomButtonSetup(true, "global_ok", true)
                },
                new AuxiliaryButtonSetup(false, null, null, null),
                ModalElementContainer.BlockerState.CLOSE,
                CommonPopupSettings.PopupWidth);

            var options = new SimpleMessageModalOption.SimpleMessageSetupData(
                "coderedemption_modal_nocamerapermission",
                SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

            ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
                setupData,
                new List<ModalDrawerOption.ModalOptionSetupData>() { options });
        }
        else if (cameraFailReason == DeviceCameraController.CameraFailReason.NoCamerasFound)
        {
            var setupData = new ModalPopupSetupData(
                "coderedemption_modal_nocamerastitle",
                null,
                new List<BottomButtonSetup>()
                {
                    new BottomButtonSetup(true, "global_ok", true)
                },
                new AuxiliaryButtonSetup(false, null, null, null),
                ModalElementContainer.BlockerState.CLOSE,
                CommonPopupSettings.PopupWidth);

            var options = new SimpleMessageModalOption.SimpleMessageSetupData(
                "coderedemption_modal_nocameras",
                SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId);

            ManagerSingleton<RainierManager>.instance.genericModalPopup.SetupModalDrawer(
                setupData,
                new List<ModalDrawerOption.ModalOptionSetupData>() { options });
        }
    }

    private IEnumerator Debug_ShowMeItems()
    {
        yield break;
    }

    private static async Task DebugRedeemAsync(List<string> codes, ShopPageCodeCardScreen screen)
    {
        var config = new RedeemCouponsRequest();
        config.couponCodes = codes;
        RedeemResponse rt = await CodeCardRedemption.RedeemCodeCards(config, delegate (Platform.Sdk.Models.ErrorResponse response)
        {
        });

        if (rt.status == Status.DONE)
        {
            var listItemData = new List<SharedLogicUtils.source.DataTypes.ItemData>();
            var response = rt.successResponse;
            if (response.redeemCouponResults != null)
            {
                foreach (Platform.Sdk.Models.Commerce.CouponRedeemData c in response.redeemCouponResults)
                {
                    if (string.IsNullOrEmpty(c.localizedError))
                    {
                        var invoice = c.invoice;
                        var detail = invoice.GetInvoiceDetails();

                        foreach (var i in detail.grantInventoryItems)
                        {
                            var id = CodeCardRedemption.TryGetItemDataFromHiLo(i.hi, i.lo, i.quantity, (SharedLogicUtils.DataTypes.ErrorResponse err) => { });

                            if (id != null && id.status == CodeCardRedemption.ItemInfo.Status.DONE)
                                listItemData.Add(id.itemData);
                        }

                        if (detail.createdCollections.Count > 0)
                        {
                            await InventoryService.deck.GetCollectionsAsync(new Dictionary<string, SharedSDKUtils.DeckInfo>(), delegate (SharedLogicUtils.DataTypes.ErrorResponse err)
                            {
                            }, true);
                        }

                        foreach (var cur in detail.grantCurrency)
                        {
                            listItemData.Add(CodeCardRedemption.GetCurrencyItemData(cur.name, cur.quantity));
                        }
                    }
                }
            }
            AnywhereCoroutine.Instance.unmanaged.StartCoroutine(screen.ClaimActionCoroutine(listItemData.ToArray()));
        }
    }

    /// <summary>
    /// Right means the accumulated drag total is negative, and Left means it is positive. None
    /// covers the dead zone of 30 around zero.
    /// </summary>
    private enum LastDragDirection
    {
        None,
        Left,
        Right
    }

    /// <summary>
    /// Selects which single scan effect PlayScanFXAnimations shows. None hides all of them.
    /// </summary>
    private enum ScanFXAnimation
    {
        None,
        IsAnalyzing,
        DidSucceed,
        DidFail
    }
}
