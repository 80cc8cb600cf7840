/*
 * Holds a serializable list of emotes, each pairing an icon texture with a playback key, and
 * returns entries by list position through a read-only indexer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EmoteConfig : ScriptableObject
{
    [Serializable]
    public class EmoteData
    {
        public Texture iconTexture;
        public string playbackKey;
    }

    public List<EmoteData> availableEmotes = new List<EmoteData>();

    public EmoteData this[int i] { get { return availableEmotes[i]; } }

    [ContextMenu("Create/Studio/EmoteConfig")]
    public static void CreateEmoteConfig()
    {
        ScriptableObject.CreateInstance<EmoteConfig>();
    }
}
