/*
 * Publishes itself as a static instance in AfterStart so other code can reach its one sfx hook;
 * instance is null before then.
 */
using UnityEngine;
using LANNOLIX;

public class DialogueManagerAudioCollection : RainierAudioCollection
{
    private static DialogueManagerAudioCollection _instance;

    public static DialogueManagerAudioCollection instance
    {
        get {
            return _instance;
        }
    }

    public AudioControlHook sfx;

    public override void AfterStart()
    {
        _instance = this;
    }
}
