/*
 * Fills the challenge screen header with a countdown to the end time, the locked or unlocked pass
 * state, every assigned expansion logo and, when a banner asset name is given, the banner images.
 */
using System;
using SharedLogicUtils.source.DataTypes.ExpansionChallenge;
using UnityEngine;

public class ExpansionChallengeHeader : MonoBehaviour
{
    public TimeLeftDisplay? timeLeft;
    public GameObject? passLocked;
    public GameObject? passUnlocked;
    public ExpansionLogoLoader[]? logoLoaders;
    
    public ThumbnailAssetBundleLoader[]? bannerImageLoaders;
    
    public void Initialize(ExpansionChallengeData expansionChallengeData, DateTime endTime, bool challengePassUnlocked)
    {
        timeLeft!.SetEndTime(endTime);
        // UpdateChallengePass can also be called on its own later to flip the pass state without
        // reloading the images.
        UpdateChallengePass(challengePassUnlocked);

        // load the logo using our expansion id
        for (int i = 0; i < logoLoaders!.Length; i++)
        {
            // Null array entries are skipped; each remaining loader gets the same expansion id.
            if (logoLoaders[i] != null)
            {
                logoLoaders[i]!.Load(expansionChallengeData.expansionId, null);
            }
        }

        // load the banner here using our bannerAssetName
        for (int i = 0; i < bannerImageLoaders!.Length; i++)
        {
            // An empty or null bannerAssetName leaves every banner loader untouched.
            if (bannerImageLoaders[i] != null && 
                !String.IsNullOrEmpty(expansionChallengeData.bannerAssetName))
            {
                bannerImageLoaders[i]!.Load(expansionChallengeData.bannerAssetName, null);
            }
        }
    }

    public void UpdateChallengePass(bool challengePassActive)
    {
        if (passLocked)
        {
            passLocked!.SetActive(!challengePassActive);
        }

        if (passUnlocked)
        {
            passUnlocked!.SetActive(challengePassActive);
        }
    }
}
