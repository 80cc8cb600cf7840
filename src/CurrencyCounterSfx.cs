/*
 * Polls each frame whether any visible CurrencyDisplay in the inspector-set group is animating,
 * and starts or stops the shared currency counter loop to match. IsPlaying records the last state
 * this component asked for, so Play and Stop act only on a change. Disabling or destroying the
 * component stops the loop.
 */
using System.Collections.Generic;
using LANNOLIX.Controller;
using UnityEngine;

public class CurrencyCounterSfx : MonoSingleton<CurrencyCounterSfx>
{
    [SerializeField] private string currencyGroup;

    public bool IsPlaying { get; private set; }

    private void Update()
    {
        bool shouldPlay = IsCurrencyDisplayAnimatingInGroup(currencyGroup);
        if (IsPlaying != shouldPlay)
        {
            if (shouldPlay)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }
    }

    private void OnDisable()
    {
        Stop();
    }

    protected override void OnDestroy()
    {
        Stop();
        base.OnDestroy();
    }

    private void Play()
    {
        // Only the singleton's own instance drives the audio, so a duplicate component never
        // starts or stops the shared loop.
        if (instance != this)
        {
            return;
        }

        if (IsPlaying)
        {
            return;
        }

        AudioControlHook audioControl = MainMenuAudioCollection.instance ? MainMenuAudioCollection.instance.currencyCounterLoop : null;

        if (audioControl != null && !audioControl.GetIsPlaying())
        {
            // The loop is not restarted if it is already playing. IsPlaying is still set below
            // even when no audio hook exists, so Update won't retry every frame.
            audioControl.Play();
        }

        IsPlaying = true;
    }

    private void Stop()
    {
        if (instance != this)
        {
            return;
        }

        if (!IsPlaying)
        {
            return;
        }

        AudioControlHook audioControl = MainMenuAudioCollection.instance ? MainMenuAudioCollection.instance.currencyCounterLoop : null;

        if (audioControl != null)
        {
            audioControl.Stop();
        }

        IsPlaying = false;
    }

    private static bool IsCurrencyDisplayAnimatingInGroup(string groupName)
    {
        List<CurrencyDisplay> groupDisplays = CurrencyDisplay.GetCurrencyDisplaysByGroup(groupName);
        // An unknown group yields a null list; the lifted comparison against a null Count is
        // false, so the loop never runs and the result is false.
        for (int i = 0; i < groupDisplays?.Count; i++)
        {
            if (!groupDisplays[i].IsVisible)
            {
                continue;
            }

            if (groupDisplays[i].IsAnimating)
            {
                return true;
            }
        }

        return false;
    }
}
