// The game's own reward screen: the particle effects played when granted items are collected.
using UnityEngine;

public class ContentItemGrantingEffects : MonoBehaviour
{
    [SerializeField] private ParticleSystem collectionEffect;
    [SerializeField] private ParticleSystem collectAllEffect;

    /// <summary>
    /// One item collected.
    /// </summary>
    public void PlayCollection()
    {
        Play(collectionEffect);
    }

    /// <summary>
    /// All remaining items collected at once.
    /// </summary>
    public void PlayCollectAll()
    {
        Play(collectAllEffect);
    }

    /// <summary>
    /// Stops and clears both effects.
    /// </summary>
    public void Reset()
    {
        Stop(collectionEffect);
        Stop(collectAllEffect);
    }

    private static void Play(ParticleSystem effect)
    {
        if (!effect) return;
        effect.gameObject.SetActive(true);
        effect.Play();
    }

    private static void Stop(ParticleSystem effect)
    {
        if (effect) effect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
