/*
 * HandleMatchmakeError picks one of three popups. Deck error codes get a decks button. Failing
 * that, an outfit mention gets an outfit button, but only if the context supplies an action.
 * Otherwise the popup is plain. Every popup goes through ShowPopup, which always adds a close
 * button and, when given, one action button, then hands both to the shared modal popup. The
 * matchmaking body is the server's raw message, while the card data popup uses localization IDs.
 */
using System.Collections.Generic;
using System.Linq;
using SharedLogicUtils.DataTypes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Shows the popup for a failed matchmaking attempt (with a jump to the decks or the outfit where the
/// error is about them) and the popup for card data that is older than the server's.
/// </summary>
public static class MatchErrorController
{
    /// <summary>
    /// Compared against each entry's code in the response's errors list.
    /// </summary>
    private const int DeckErrorCode = 42054;
    private const int NoActiveDeckErrorCode = 42060;
    private const string ForceDebugErrorPrefKey = "ForceMatchmakeDebugError";

    /// <summary>
    /// Listeners fire at most once: the decks button clears them after invoking.
    /// </summary>
    public static UnityEvent onSelectGoToDeck = new UnityEvent();

    public static ErrorResponse debugErrorResponse = new ErrorResponse(42000, "Forced matchmaking error (debug)");

    public static bool IsForcingDebugError()
    {
        return PlayerPrefs.GetInt(ForceDebugErrorPrefKey, 0) == 1;
    }

    public static void OpenCardDataMismatchPopup()
    {
        ShowPopup("card_data_mismatch", "card_data_mismatch_body", SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.LocId, null, null);
    }

    public static void HandleMatchmakeError(NetworkMatchController.MatchmakeErrorContext context, ErrorResponse error)
    {
        // A null response or list counts as empty, giving a plain popup with an empty body.
        var errors = error?.errors ?? new List<ErrorResponse.Error>();
        bool deckError = errors.Any(e => e.code == DeckErrorCode || e.code == NoActiveDeckErrorCode);
        // A case-insensitive substring test. The deck check wins when both match.
        bool outfitError = context.OnOutfitErrorAction != null && errors.Any(e => e.message != null && e.message.ToLowerInvariant().Contains("outfit"));
        string message = error?.errorMessage ?? "";
        if (deckError)
        {
            var onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            onClick.AddListener(() =>
            {
                onSelectGoToDeck.Invoke();
                // Cleared so listeners added for this popup do not fire from a later one.
                onSelectGoToDeck.RemoveAllListeners();
            });
            ShowPopup("matchmaking_error", message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText, "go_to_decks", onClick);
        }
        else if (outfitError)
        {
            var onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
            onClick.AddListener(() => context.OnOutfitErrorAction());
            ShowPopup("matchmaking_error", message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText, "go_to_outfit", onClick);
        }
        else
        {
            ShowPopup("matchmaking_error", message, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType.RawText, null, null);
        }
    }

    private static void ShowPopup(string titleLocID, string body, SimpleMessageModalOption.SimpleMessageSetupData.MessageValueType bodyType, string actionLocID, UnityEngine.UI.Button.ButtonClickedEvent onAction)
    {
        // Close always comes first, and the optional action button follows it.
        var buttons = new List<BottomButtonSetup> { new BottomButtonSetup(true, "global_close", true) };
        if (actionLocID != null)
        {
            buttons.Add(new BottomButtonSetup(true, actionLocID, true, onAction));
        }
        // Blocks input behind the popup, at the common width, anchored at zero offset.
        var arguments = new ModalPopupSetupData(titleLocID, (object[])null, buttons, new AuxiliaryButtonSetup(), ModalElementContainer.BlockerState.BLOCK,
            CommonPopupSettings.PopupWidth, Vector2.zero, ModalPopupSetupData.PositionMode.ANCHORED_POS);
        var options = new List<ModalDrawerOption.ModalOptionSetupData>
        {
            new SimpleMessageModalOption.SimpleMessageSetupData(body, bodyType)
        };
        RainierManager.instance.genericModalPopup.SetupModalDrawer(arguments, options);
    }
}
