/*
 * Turns taps on an opening pack into animation steps. A counter starting at -1 is advanced on each
 * tap and passed to the booster asset's StepAnimation and to the reward controller. The reward's
 * own click handling runs once the asset accepts a step past the last card.
 */
using UnityEngine;

public class ContentItemBoosterInteraction : ContentItemRewardDragInteraction
{
    private ContentItem3DAsset_Booster booster3DAsset;
    private ContentItemRewardController_Booster boosterController;
    private int state = -1;

    #region Initialization
    
    protected override void Awake()
    {
        base.Awake();
        canAnimateDrag = false;

        state = -1;
    }

    public void Init(ContentItemRewardController_Booster boosterController, ContentItem3DAsset boosterAsset)
    {
        this.boosterController = boosterController;
        booster3DAsset = (ContentItem3DAsset_Booster) boosterAsset;
        state = -1;
        
        StepAnimation();
    }

    #endregion
    
    protected override void OnActiveClick()
    {
        if (state >= 0)
        {
            // Play VO base on current state
            if (state == 0)
            {
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.cardPackOpen);
            }
            else if (state >= 1)
            {
                MainMenuAudioCollection.instance?.Play(MainMenuAudioCollection.instance.cardRewardCollect);
            }

            StepAnimation();
        }
    }

    private void StepAnimation()
    {
        state++;

        // The counter advances even when the asset refuses a step, so the end check uses >=; with
        // five cards, a step at 6 that the asset accepts finishes the reward.
        if (booster3DAsset.StepAnimation(state) && state >= boosterController.numberOfCards + 1)
        {
            base.OnActiveClick();
            return;
        }

        boosterController.UpdateAnimState(state);
    }
}
