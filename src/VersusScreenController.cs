/*
 * Drives the versus screen shown before a match. Start hides the screen, sets the music, schedules
 * a later music change and loads match info. LoadMatchInfo picks the local and opposing players,
 * fills in names, ranks, decks and catchphrases, and builds the opponent avatar string. It then
 * races the avatar load against a timeout coroutine. Whichever finishes first starts
 * AvatarsLoaded, and the avatarLoaded guard keeps it to one start. AvatarsLoaded shows the screen
 * and starts the pose animations. It waits for the animator's idle state, every pose callback and
 * the hex wipe, then starts the match.
 */
using System.Text;
using System.Collections;
using LANNOLIX.Commands;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using UnityEngine.UI;
using LANNOLIX.RumbleHandler;
using SharedSDKUtils;
using SharedLogicUtils.source.DataTypes;
using SharedLogicUtils.source.DataTypes.Season;

public class VersusScreenController : MonoBehaviour
{
    [SerializeField]
    private LocText playerName = null;
    [SerializeField]
    private LocText opponentName = null;
    [SerializeField]
    private LocText playerCatchphrase = null;
    [SerializeField]
    private LocText opponentCatchphrase = null;
    [SerializeField]
    private SeasonRankDetails playerSeasonRankDetails = null;
    [SerializeField]
    private SeasonRankDetails opponentSeasonRankDetails = null;
    [SerializeField]
    private DeckCustomizationTrio playerDeckCustomizations = null;
    [SerializeField]
    private DeckCustomizationTrio opponentDeckCustomizations = null;
    [SerializeField]
    private GameObject versusScreen = null;
    [SerializeField]
    private Animator animation = null;
    [SerializeField]
    private ParticleSystem hexWipe = null;

    private Coroutine avatarTimeout;
    private Coroutine avatarLoaded;
    private PlayerDetails localPlayer;
    private PlayerDetails opponentPlayer;
    [SerializeField]
    private float poseDelay = 0.1f;
    /// <summary>
    /// Hash of the idle state that AvatarsLoaded polls on animator layer 0 before closing the
    /// matchmaking overlay.
    /// </summary>
    private int idleHash = Animator.StringToHash("CanvasGroupOn_Idle");
    /// <summary>
    /// The timeout forces opponent defaults after 10 seconds and shows the screen after 5 more, so
    /// 15 seconds at most.
    /// </summary>
    private const float TIMEOUT_DELAY = 10f;
    private const float TIMEOUT_ABORT = 5f;
    /// <summary>
    /// Counts pose animations still running: it is raised before each pose starts and lowered by
    /// DecAnimsComplete.
    /// </summary>
    private int animsComplete = 0;

    private AvatarCustomizationPlayerInventory _localPlayerCustomizationInventory;

    void Start()
    {
        versusScreen.SetActive(false);
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.ToBattleFromFrontEnd);
        AnywhereCoroutine.Instance.YieldForSeconds(5f).ThenExecute(Command.Obtain(() => GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.VersusMusic)));
        LoadMatchInfo();
    }

    private void LoadMatchInfo()
    {
        var playerDetails = NetworkMatchController.playerDetails;
        _localPlayerCustomizationInventory = ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations;
        // With isPlayer1 the local player is index 0, otherwise index 1.
        localPlayer = (NetworkMatchController.isPlayer1) ? playerDetails[0] : playerDetails[1];
        opponentPlayer = (NetworkMatchController.isPlayer1) ? playerDetails[1] : playerDetails[0];

        // Only the text before the first '{' is shown; a name without '{' is shown whole.
        opponentName.SetTextDirect(opponentPlayer.playerName.Split('{')[0]);
        playerName.SetTextDirect(localPlayer.playerName.Split('{')[0]);

        // Both rank panels must be assigned; outside season play they are hidden instead of
        // filled.
        if(playerSeasonRankDetails && opponentSeasonRankDetails)
        {
            if(NetworkMatchController.gameplayType == MatchLogic.GameplayType.Season)
            {
                SetLeagueAndTier(localPlayer.playerExp, playerSeasonRankDetails, HUBLeagueTowerController.seasonConfigContent);
                SetLeagueAndTier(opponentPlayer.playerExp, opponentSeasonRankDetails, HUBLeagueTowerController.seasonConfigContent);
            }
            else
            {
                playerSeasonRankDetails.gameObject.SetActive(false);
                opponentSeasonRankDetails.gameObject.SetActive(false);
            }
        }

        if(playerDeckCustomizations && opponentDeckCustomizations)
        {
            playerDeckCustomizations.SetupForDeck(localPlayer.deckInfo);
            opponentDeckCustomizations.SetupForDeck(opponentPlayer.deckInfo);
        }

        if (_localPlayerCustomizationInventory?._currentOutfit != null)
        {
            // A missing, empty or "none" catchphrase is replaced by a random intro phrase. That
            // phrase is saved to the inventory and the service unless it is itself empty or
            // "none".
            if (!_localPlayerCustomizationInventory._currentOutfit.customizations.TryGetValue(AvatarCustomizationType.Catchphrase, out string playerCatchPhrase) || 
                string.IsNullOrEmpty(playerCatchPhrase) || 
                playerCatchPhrase.Equals("none"))
            {
                playerCatchPhrase = ManagerSingleton<AvatarManager>.instance.GetRandomIntroPhrase();
                if (!string.IsNullOrEmpty(playerCatchPhrase) && !playerCatchPhrase.Equals("none"))
                {
                    ManagerSingleton<PlayerInventoryManager>.instance.AvatarCustomizations.SaveAvatarItemToInventoryAndService(AvatarCustomizationType.Catchphrase, playerCatchPhrase);
                }
            }

            if (string.IsNullOrEmpty(playerCatchPhrase))
            {
                playerCatchphrase.SetTextDirect("");
            }
            else
            {
                // A non-empty catchphrase is used as a localisation id, not as display text.
                playerCatchphrase.SetTextByID(playerCatchPhrase);
            }
        }

        // Stays empty when the opponent has no customizations, and the avatar load still starts
        // with it.
        string avatarData = "";
        if (opponentPlayer.outfit?.customizations != null)
        {
            if (!opponentPlayer.outfit.customizations.TryGetValue(AvatarCustomizationType.Catchphrase, out string opponentCatchPhrase) || 
                string.IsNullOrEmpty(opponentCatchPhrase) || 
                opponentCatchPhrase.Equals("none"))
            {
                // The opponent's random phrase is only displayed, never saved.
                opponentCatchPhrase = ManagerSingleton<AvatarManager>.instance.GetRandomIntroPhrase();
            }

            if (string.IsNullOrEmpty(opponentCatchPhrase))
            {
                opponentCatchphrase.SetTextDirect("");
            }
            else
            {
                opponentCatchphrase.SetTextByID(opponentCatchPhrase);
            }

            StringBuilder buildingAvatarString = new StringBuilder();
            // Joins the first twenty customization types in enum order with ':' separators,
            // writing "none" for each missing value. With only type 0 set to "a", the result is
            // "a:none:…:none": twenty fields and nineteen colons.
            for (int avatarIndex = 0; avatarIndex < 20; avatarIndex++)
            {
                AvatarCustomizationType customizationType = (AvatarCustomizationType)avatarIndex;
                if (opponentPlayer.outfit?.customizations != null)
                {
                    if (opponentPlayer.outfit.customizations.TryGetValue(customizationType, out string value))
                    {
                        buildingAvatarString.Append(value);
                    }
                    else
                    {
                        buildingAvatarString.Append("none");
                    }
                }
                else
                {
                    buildingAvatarString.Append("none");
                }

                if (avatarIndex < 19)
                {
                    buildingAvatarString.Append(":");
                }
            }
            avatarData = buildingAvatarString.ToString();
        }

        // The load callback and the timeout race; OnMatchCreatedCallback and AvatarTimeout each
        // start AvatarsLoaded only if the other has not.
        AnywhereCoroutine.Instance.unmanaged.StartCoroutine(ManagerSingleton<AvatarManager>.instance.LoadOpponentAvatar(avatarData, OnMatchCreatedCallback));
        avatarTimeout = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AvatarTimeout());
    }

    /// <summary>
    /// The success flag is not read: a failed load still stops the timeout and proceeds to the
    /// screen.
    /// </summary>
    private void OnMatchCreatedCallback(bool successful)
    {
        if (avatarTimeout != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(avatarTimeout);
            avatarTimeout = null;
        }

        if (avatarLoaded == null)
        {
            avatarLoaded = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AvatarsLoaded());
        }
    }

    /// <summary>
    /// After forcing opponent defaults it still waits TIMEOUT_ABORT before showing the screen,
    /// unless the load callback has already done so.
    /// </summary>
    private IEnumerator AvatarTimeout()
    {
        yield return new WaitForSeconds(TIMEOUT_DELAY);
        ManagerSingleton<AvatarManager>.instance.ForceOpponentDefaults();
        yield return new WaitForSeconds(TIMEOUT_ABORT);

        if (avatarLoaded == null)
        {
            avatarLoaded = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(AvatarsLoaded());
        }

        avatarTimeout = null;
    }

    private IEnumerator AvatarsLoaded()
    {
        // Once the screen is active, any further call does nothing, which keeps the match from
        // starting twice.
        if (!versusScreen.activeSelf)
        {
            versusScreen.SetActive(true);
            yield return new WaitForSeconds(poseDelay);
            if (_localPlayerCustomizationInventory?._currentOutfit != null)
            {
                if (!_localPlayerCustomizationInventory._currentOutfit.customizations.TryGetValue(AvatarCustomizationType.IntroAnimation, out string localPlayerPoseAnim) ||
                    string.IsNullOrEmpty(localPlayerPoseAnim) ||
                    localPlayerPoseAnim.Equals("none"))
                {
                    localPlayerPoseAnim = ManagerSingleton<AvatarManager>.instance.GetRandomIntroAnimation();
                }

                if (!string.IsNullOrEmpty(localPlayerPoseAnim))
                {
                    // The counter is raised before the pose starts, so DecAnimsComplete always has
                    // a matching increment.
                    animsComplete++;
                    ManagerSingleton<AvatarManager>.instance.FreezePoseAnimation(localPlayerPoseAnim, true, DecAnimsComplete, true);
                }
            }

            // A missing opponent outfit falls back to a random intro animation.
            if (opponentPlayer.outfit?.customizations == null ||
                !opponentPlayer.outfit.customizations.TryGetValue(AvatarCustomizationType.IntroAnimation, out string opponentPlayerPoseAnim) ||
                string.IsNullOrEmpty(opponentPlayerPoseAnim) ||
                opponentPlayerPoseAnim.Equals("none"))
            {
                opponentPlayerPoseAnim = ManagerSingleton<AvatarManager>.instance.GetRandomIntroAnimation();
            }

            if (!string.IsNullOrEmpty(opponentPlayerPoseAnim))
            {
                animsComplete++;
                ManagerSingleton<AvatarManager>.instance.FreezePoseAnimation(opponentPlayerPoseAnim, false, DecAnimsComplete, true);
            }

            // Polls once per frame until the intro animator reaches idle; only then is the
            // matchmaking overlay closed.
            while (animation.GetCurrentAnimatorStateInfo(0).shortNameHash != idleHash)
            {
                yield return null;
            }

            ManagerSingleton<OverlayManager>.instance.CloseOverlay(ManagerSingleton<OverlayManager>.instance.matchmakingOverlay);

            // Waits until every started pose has called DecAnimsComplete.
            while (animsComplete > 0)
            {
                yield return null;
            }

            if (hexWipe)
            {
                hexWipe.gameObject.SetActive(true);
                // The wipe runs until its time reaches the main duration and is then paused on its
                // last frame; without a wipe this step is skipped.
                while (hexWipe.time < hexWipe.main.duration)
                {
                    yield return null;
                }
                hexWipe.Pause();
            }

            NetworkMatchController.StartMatch(false);
        }
    }

    public void DecAnimsComplete()
    {
        animsComplete--;
    }

    /// <summary>
    /// Walks leagues and their ranks in listed order and uses the first rank whose expLimit is
    /// above exp. With limits 100 and 250, exp 100 selects the second rank. Experience at or above
    /// every limit leaves the panel untouched. The previous rank is passed as null, so the bar
    /// fills from zero.
    /// </summary>
    public void SetLeagueAndTier(uint exp, SeasonRankDetails details, SeasonConfigContent seasonConfigContent)
    {
        if (seasonConfigContent?.leagueRankContent?.leagueData == null)
        {
            return;
        }

        foreach (var league in seasonConfigContent.leagueRankContent.leagueData)
        {
            if (league?.rankData != null)
            {
                foreach (var rank in league.rankData)
                {
                    if (rank != null && exp < rank.expLimit)
                    {
                        details.Setup(null, rank, league, exp);
                        return;
                    }
                }
            }
        }
    }
}
