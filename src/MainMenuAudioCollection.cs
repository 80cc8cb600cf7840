/*
 * Groups the main menu's music, stinger and UI sound hooks, assigned in the inspector, behind a
 * static accessor.
 */
using UnityEngine;
using LANNOLIX;

public class MainMenuAudioCollection : RainierAudioCollection
{

    /// <summary>
    /// Set only in AfterStart, so instance returns null until this collection has started; a
    /// collection that starts later replaces the reference.
    /// </summary>
    public static MainMenuAudioCollection _instance;

    public AudioControlHook mainMusic;
    public AudioControlHook preMatchStinger;
    public AudioControlHook gameModeSelectButton;
    public AudioControlHook selectDeck;
    public AudioControlHook menuExpand;
    public AudioControlHook menuClose;
    public AudioControlHook matchStartButton;
    public AudioControlHook matchStartCancelButton;
    public AudioControlHook deckSelectSfx;
    public AudioControlHook deckOptionsExpandSfx;
    public AudioControlHook deckOptionsCloseSfx;
    public AudioControlHook coinCollect;
    public AudioControlHook creditsCollect;
    public AudioControlHook crystalCollect;
    public AudioControlHook currencyCounterLoop;
    public AudioControlHook rewardsReceive;
    public AudioControlHook greenBox;
    public AudioControlHook limitCounter;
    public AudioControlHook progressBarLoop;
    public AudioControlHook fullArtRareCardRewardCollectReveal;
    public AudioControlHook rareCardReveal;
    public AudioControlHook cardRewardCollect;
    public AudioControlHook cardRewardFlipReveal;
    public AudioControlHook cardPack;
    public AudioControlHook cardPackOpen;
    public AudioControlHook tradedForCredits;
    public AudioControlHook cardWhooshIn;
    public AudioControlHook collectAll;
    public AudioControlHook opponentFound;

    /// <summary>
    /// Read-only view of _instance, although the public static field itself can still be written
    /// directly.
    /// </summary>
    public static MainMenuAudioCollection instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Only publishes the instance; none of the hooks are played or checked here.
    /// </summary>
    public override void AfterStart()
    {
        _instance = this;
    }
}
