/*
 * Plays short full-screen animations for welcome, pass purchase, tier unlock and challenge
 * completion on a single Animation component. PlayAnimation switches the clip, resets the four
 * holders and shows only the matching one, then waits a fixed three seconds. Each Activate
 * coroutine opens the overlay, plays its sequence through PlayAnimation and closes the overlay
 * again. The tier-unlock sequence also switches the music state and schedules a switch back.
 */
using System.Collections;
using System.Collections.Generic;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using LANNOLIX.Audio.API;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.GameSettings;
using LANNOLIX.Localization;
using UnityEngine;

public class ExpansionChallengeAnimationsOverlay : OverlayScreenGroup
{
    [Header("Anim References")]
    public Animation? anim;
    public AnimationClip? unlockTierAnim;
    public GameObject? unlockTierHolder;
    public AnimationClip? completeAnim;
    public GameObject? completeHolder;
    public AnimationClip? welcomeAnim;
    public GameObject? welcomeHolder;
    public AnimationClip? purchasePassAnim;
    public GameObject? purchaseHolder;
    
    [Header("Dynamic Elements")]
    
    public LocText? tierUnlockedTxt;
    
    /// <summary>
    /// Stopping first lets a new clip replace one that is still playing. Every holder's local
    /// transform is reset before only the target holder is enabled.
    /// </summary>
    private IEnumerator PlayAnimation(AnimationClip clip, GameObject holder)
    {
        anim!.Stop();
        anim!.clip = clip;
        anim.Play();
        
        unlockTierHolder!.transform.ClearLocalTransform();
        completeHolder!.transform.ClearLocalTransform();
        welcomeHolder!.transform.ClearLocalTransform();
        purchaseHolder!.transform.ClearLocalTransform();

        unlockTierHolder!.SetActive(unlockTierHolder == holder);
        completeHolder!.SetActive(completeHolder == holder);
        welcomeHolder!.SetActive(welcomeHolder == holder);
        purchaseHolder!.SetActive(purchaseHolder == holder);

        // i wish i could just wait for the animation to end, but the unlock tier animation is usually gated by backend response times, so just hacking it a bit here
        yield return new WaitForSeconds(3f);
    }

    public IEnumerator ActivateWelcome(string expansionId)
    {
        Activate();
        
        yield return PlayAnimation(welcomeAnim!, welcomeHolder!);

        var overflowController = OverlayManager.instance.overflowMenu;
        // After the welcome animation, waits for as long as the overflow menu is the current
        // overlay.
        while (OverlayManager.instance.IsCurrentOverlay(overflowController.MyOverlayScreenGroup))
        {
            yield return null;
        }

        // Closes only if the overlay is still open, because something else may have closed it
        // while this coroutine waited.
        if (OverlayManager.instance.IsOpenOverlay(this))
        {
            Deactivate();
        }
    }
    
    public IEnumerator ActivatePurchasePass(string expansionId)
    {
        Activate();
        
        yield return PlayAnimation(purchasePassAnim!, purchaseHolder!);
        
        Deactivate();
    }
    
    public IEnumerator ActivateUnlockTier(int tier, bool completed)
    {
        GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_TierUp);
        // The music goes back after six seconds on its own timer, separate from this coroutine.
        // Both animations together also take six seconds.
        AnywhereCoroutine.Instance.YieldForSeconds(6f, true).ThenExecute(Command.Obtain(() =>
        {
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.STG_Silence);
            GlobalAudioCollection.instance.SetMusicState(GlobalAudioCollection.MusicState.FrontEnd);
        }));
        
        Activate();
        // The tier number is put into the localised text before the animation starts, so it is
        // visible from the first frame.
        tierUnlockedTxt!.SetTextByIDFormat(tierUnlockedTxt.startResourceId, tier);
        yield return PlayAnimation(unlockTierAnim!, unlockTierHolder!);
        if (completed)
        {
            yield return PlayAnimation(completeAnim!, completeHolder!);
        }
        
        Deactivate();
    }
}
