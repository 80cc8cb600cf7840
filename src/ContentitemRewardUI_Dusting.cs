/*
 * Shows how many copies of a granted item the player owns and whether it was dusted into currency.
 * SetDusting first shows the pre-dust count. A coroutine then waits delayDurationInSeconds,
 * switches to the post-dust count, shows the dust amount when the item was dusted, and may play a
 * sound half a second later. SetDusting calls CancelReveal, so a new item stops a pending reveal
 * from the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using CardDatabase.DataAccess;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine;

public class ContentitemRewardUI_Dusting : MonoBehaviour
{
    [SerializeField] private LocText countTxt;
    [SerializeField] private LocText maxCountTxt;
    [SerializeField] private LocText itemLabelTxt;
    [SerializeField] private LocText dustingAmountTxt;

    [SerializeField] private GameObject dustHolder;
    [SerializeField] private GameObject partiallyOwnedHolder;
    [SerializeField] private GameObject maxOwnedHolder;
    [SerializeField] private GameObject countTickEffect;

    public float delayDurationInSeconds = 1;
    private bool soundPlayed = false;

    private Coroutine revealCo;

    private void Awake()
    {
        dustHolder.SetActive(false);
        maxOwnedHolder.SetActive(false);
        countTickEffect.SetActive(false);
    }

    public void SetDusting(GrantedItemUIData itemData)
    {
        // Resetting this lets each new item play its own sound once.
        soundPlayed = false;
        var iconAndNumberLoc = RainierUIUtility.GetIconAndNumberLocForCurrency(itemData.CurrencyType);
        dustingAmountTxt.SetTextByIDFormat(iconAndNumberLoc, itemData.CurrencyRewarded);
        dustHolder.SetActive(false);
        SetCount(itemData.PreDustAmountOwned, itemData.MaxLimit, itemData.PreDustAtMaxLimit, itemData.HasAMaxLimit);
        countTickEffect.SetActive(false);

        CancelReveal();
        revealCo = StartCoroutine(RevealFinalUI(itemData));

    }

    private IEnumerator RevealFinalUI(GrantedItemUIData itemData)
    {
        yield return new WaitForSeconds(delayDurationInSeconds);
        dustHolder.SetActive(itemData.ItemWasDusted);
        countTickEffect.SetActive(true);
        SetCount(itemData.PostDustAmountOwned, itemData.MaxLimit, itemData.PostDustAtMaxLimit, itemData.HasAMaxLimit);
        PlayDustingSfx(itemData.PostDustAtMaxLimit, itemData.HasAMaxLimit);
    }

    private void PlayDustingSfx(bool fullyOwned, bool hasAMaxLimit)
    {
        // Sound plays only for items without a maximum limit and only while soundPlayed is false.
        // The flag is set after the 0.5 s delay, not when the sound is scheduled.
        if (hasAMaxLimit || soundPlayed)
        {
            return;
        }

        if (fullyOwned)
        {
            StartCoroutine(TradedForCreditsSFXDelay());
        }
        else
        {
            StartCoroutine(LimitCounterSFXDelay());
        }
    }

    /// <summary>
    /// With a limit, both labels format their own starting resource id with current and max, and
    /// exactly one of the partial and full holders is shown. Without a limit, only the plain count
    /// is shown and the partial holder stays on.
    /// </summary>
    private void SetCount(int current, int max, bool fullyOwned, bool hasMaximumLimit)
    {
        if (hasMaximumLimit)
        {
            countTxt.SetTextByIDFormat(countTxt.startResourceId, current, max);
            maxCountTxt.SetTextByIDFormat(maxCountTxt.startResourceId, current, max);
            maxOwnedHolder.SetActive(fullyOwned);
            partiallyOwnedHolder.SetActive(!fullyOwned);
        }
        else
        {
            countTxt.SetTextByIDFormat("global_number", current);
            maxOwnedHolder.SetActive(false);
            partiallyOwnedHolder.SetActive(true);
        }

    }

    /// <summary>
    /// Stops only the reveal; a sound coroutine that is already scheduled still runs.
    /// </summary>
    public void CancelReveal()
    {
        if(revealCo != null)
        {
            StopCoroutine(revealCo);
        }
    }

    private IEnumerator LimitCounterSFXDelay()
    {
        yield return new WaitForSeconds(0.5f);
        MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.limitCounter);
        soundPlayed = true; 
    }

    private IEnumerator TradedForCreditsSFXDelay()
    {
        yield return new WaitForSeconds(0.5f);
        MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.tradedForCredits);
        soundPlayed = true;
    }
}
