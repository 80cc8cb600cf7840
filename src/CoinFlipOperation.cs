/*
 * Shows a coin flip from a server modification. It displays a lead-in message, opens the coin
 * overlay, runs the flip coroutine, holds the result and then closes the message and, unless
 * stayOpen is set, the overlay. On failure, CleanupAfterOperationFailure closes the same UI.
 * Timeout reports include the flip details.
 */
using System.Collections;
using MatchLogic;
using LANNOLIX.Localization;
using LANNOLIX.NewRelic;
using UnityEngine;

public class CoinFlipOperation : MatchOperation
{
    /// <summary>
    /// Adds up the scripted waits plus 2 seconds of buffer. For 3 coins this gives 1.6 +
    /// estimate(3) + 2.0 + 0.4 + 2.0, which is 6.0 seconds plus the overlay's flip estimate.
    /// </summary>
    protected override float TimeoutDuration_s => (2 * messageIntroDuration_s)
        + CoinFlipOverlay.GetEstimatedRuntimeForFlip(mod.flipResults.Length)
        + messageDuration_s + messageOutroDuration_s + 2.0f; // two intro or outro buffers
    private static readonly float messageIntroDuration_s = 0.8f;
    private static readonly float messageDuration_s = 2.0f;
    private static readonly float messageOutroDuration_s = 0.4f;
    private CoinFlipModification mod;

    public CoinFlipOperation(MatchOperationResult operation, CoinFlipModification mod) : base(operation)
    {
        this.mod = mod;
    }

    protected override IEnumerator RunOperation()
    {
        float fontSize = MatchManager.instance.IsLandscapeMatch ? 0.35f : 0.4f;

        string leadInMessage;

        // An override key wins. Otherwise, flip-until uses the until-tails text, one result uses
        // the single text, and more results use the count text.
        if (string.IsNullOrEmpty(mod.uiMessageOverride))
        {
            if (mod.flipUntil)
            {
                leadInMessage = LocalizationManager.Instance.GetString("battle_coinflip_until_tails");
            }
            else if (mod.flipResults.Length == 1)
            {
                leadInMessage = string.Format(LocalizationManager.Instance.GetString("battle_coinflip_single"), mod.flipResults.Length);
            }
            else
            {
                leadInMessage = string.Format(LocalizationManager.Instance.GetString("battle_coinflip_x_coins"), mod.flipResults.Length);
            }
        }
        else
        {
            leadInMessage = LocalizationManager.Instance.GetString(mod.uiMessageOverride);
        }

        MatchManager.instance.MessageBarScreenSpace.Setup(leadInMessage, null, fontSize);
        yield return new WaitForSeconds(messageIntroDuration_s);
        MatchManager.instance.coinFlip.Open(CoinFlipOverlay.CoinFlipMode.Standard, mod);
        yield return new WaitForSeconds(messageIntroDuration_s);

        // Waits until the overlay has flipped every coin.
        yield return MatchManager.instance.coinFlip.FlipAllCoins();

        yield return new WaitForSeconds(messageDuration_s);
        MatchManager.instance.MessageBarScreenSpace.Close();
        if (!mod.stayOpen)
            MatchManager.instance.coinFlip.Close();

        yield return new WaitForSeconds(messageOutroDuration_s);

        operationCompletedNormally = true;
    }

    /// <summary>
    /// Repeats the normal closing steps so a failed flip does not leave the message bar or overlay
    /// open.
    /// </summary>
    protected override void CleanupAfterOperationFailure()
    {
        MatchManager.instance.MessageBarScreenSpace.Close();
        if (!mod.stayOpen)
        {
            MatchManager.instance.coinFlip.Close();
        }
    }

    protected override void AppendOperationSpecificTimeoutData(IInsightsEvent evt)
    {
        base.AppendOperationSpecificTimeoutData(evt);
        // Null results are logged as an empty string so the timeout event can still be built.
        string flipResultsText = mod.flipResults != null ? string.Join(",", mod.flipResults) : "";
        evt.Add("CoinFlipDetails",
            $"res:{flipResultsText}, until:{mod.flipUntil}, h:{mod.headsCount}, P1C:{mod.useP1Coin}, stayopen:{mod.stayOpen}");
    }
}
