/*
 * Exposes a startup music hook and a button click hook through a static instance that AfterStart
 * sets and that stays null until then.
 */
using UnityEngine;
using LANNOLIX;

public class LoadOnStartAudioCollection : RainierAudioCollection
{
    public static LoadOnStartAudioCollection _instance;

    public AudioControlHook loadOnStartMusic;
    public AudioControlHook buttonClickSfx;

    public static LoadOnStartAudioCollection instance
    {
        get {
            return _instance;
        }
    }

    public override void AfterStart()
    {
        _instance = this;
    }
}
