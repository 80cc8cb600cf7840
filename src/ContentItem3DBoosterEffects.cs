/*
 * Plays the pack's visual effects. The burst swaps the pack graphic for its dissolve effect. Tap,
 * collection and rarity effects are instantiated under one holder, each with an added KillSelf
 * component set to four seconds.
 */
using RainierClientSDK;
using UnityEngine;

public class ContentItem3DBoosterEffects : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform effectsHolder;
    [SerializeField] private GameObject boosterGraphics;
    [SerializeField] private GameObject boosterDissolveEffect;

    [Header("Templates")]
    [SerializeField] private GameObject collectionEffectTemplate; // AKA the little happy dust particles
    [SerializeField] private GameObject tapTemplate;
    [SerializeField] private GameObject[] rarityTemplates;

    public void PlayBoosterEffect()
    {
        boosterDissolveEffect.SetActive(true);
        boosterGraphics.SetActive(false);
    }

    public void PlayCollectionEffect()
    {
        SpawnEffect(collectionEffectTemplate);
    }

    public void PlayRarityEffect(int rarity)
    {
        SpawnEffect(GetRarityTemplate(rarity));
    }

    public void PlayTapEffect()
    {
        SpawnEffect(tapTemplate);
    }

    #region Effect Spawning Helpers

    private void SpawnEffect(GameObject template)
    {
        // A missing template, including a rarity with no matching tier, plays nothing.
        if (template == null)
        {
            return;
        }

        const float duration = 4f;
        GameObject effectObject = Instantiate(template, effectsHolder);
        KillSelf killSelfComp = effectObject.AddComponent<KillSelf>();
        killSelfComp.timeBeforeDeathInSeconds = duration;
    }

    #endregion

    #region Effect Getters

    public GameObject GetRarityTemplate(int rarity)
    {
        int rarityTier = ContentItemGrantingServerUtils.GetRarityTier(rarity);
        // The rarity sort order is first reduced to a tier, which indexes rarityTemplates; tiers
        // outside the array give null, so no effect plays.
        if (rarityTier < 0 || rarityTier >= rarityTemplates.Length)
        {
            return null;
        }
        return rarityTemplates[rarityTier];
    }

    #endregion
    
    #region Particle Effect Helpers

    public void FastForward()
    {
        // Only effects under the holder are sped up, to four times normal, matching the card
        // Animator's skip speed.
        ParticleSystem[] effectSystems = effectsHolder.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particleSys in effectSystems)
        {
            ParticleSystem.MainModule module = particleSys.main;
            module.simulationSpeed = 4;
        }
    }

    #endregion
}
