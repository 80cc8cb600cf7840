/*
 * Stores animation sequences keyed by MoverType in a dictionary that Unity can serialize, by
 * mirroring it into two parallel key and value lists around each serialization pass.
 * SpecializedCardAnimRegistry exposes one such map on a component for lookup by mover type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class AnimSequenceMap : IDictionary<MoverType, CardAnimSequence>, ISerializationCallbackReceiver //IDictionary
{
    [SerializeField] List<MoverType> _keys;
    [SerializeField] List<CardAnimSequence> _values;
    Dictionary<MoverType, CardAnimSequence> _kvps;

    /// <summary>
    /// Created lazily, so lists or a dictionary left null after construction or deserialization are
    /// built on first use.
    /// </summary>
    List<MoverType> keys { get { return _keys  ?? (_keys   = new List<MoverType>()); } }
    List<CardAnimSequence> values { get { return _values ?? (_values = new List<CardAnimSequence>()); } }
    Dictionary<MoverType, CardAnimSequence> kvps { get { return _kvps ?? (_kvps = new Dictionary<MoverType, CardAnimSequence>()); } }

    #region IDictionary implementation

    public IEnumerator<KeyValuePair<MoverType, CardAnimSequence>> GetEnumerator() { return ((IEnumerable<KeyValuePair<MoverType, CardAnimSequence>>)kvps).GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public void Add(KeyValuePair<MoverType, CardAnimSequence> item) { kvps.Add(item.Key, item.Value); }

    public void Clear() { kvps.Clear(); }

    public bool Contains(KeyValuePair<MoverType, CardAnimSequence> item) { return kvps.Contains(item); }

    /// <summary>
    /// Copies as many pairs as fit and returns silently on a null array or negative index instead
    /// of throwing.
    /// </summary>
    public void CopyTo(KeyValuePair<MoverType, CardAnimSequence>[] array, int arrayIndex) { if (array == null || arrayIndex < 0) return; foreach (var kv in kvps) { if (arrayIndex >= array.Length) break; array[arrayIndex++] = kv; } }

    /// <summary>
    /// Removes by key alone; the pair's value is not compared.
    /// </summary>
    public bool Remove(KeyValuePair<MoverType, CardAnimSequence> item) { return kvps.Remove(item.Key); }

    public int Count { get { return kvps.Count; } }

    public bool IsReadOnly { get { return false; } }

    public void Add(MoverType key, CardAnimSequence value) { kvps.Add(key, value); }

    public bool ContainsKey(MoverType key) { return kvps.ContainsKey(key); }

    public bool Remove(MoverType key) { return kvps.Remove(key); }

    public bool TryGetValue(MoverType key, out CardAnimSequence value) { return kvps.TryGetValue(key, out value); }

    public CardAnimSequence this[MoverType key] { get { return kvps[key]; } set { kvps[key] = value; } }

    public ICollection<MoverType> Keys { get { return kvps.Keys; } }

    public ICollection<CardAnimSequence> Values { get { return kvps.Values; } }

    #endregion
    #region ISerializationCallbackReceiver implementation

    /// <summary>
    /// Rebuilds both lists from the dictionary, calling Save on each sequence first, so keys[i]
    /// pairs with values[i].
    /// </summary>
    public void OnBeforeSerialize()
    {
        keys.Clear();
        values.Clear();
        foreach (var kv in kvps)
        {
            keys.Add(kv.Key);
            kv.Value.Save();
            values.Add(kv.Value);
        }
    }

    /// <summary>
    /// Rebuilds the dictionary from the index-matched lists, calling Load on each sequence; a
    /// repeated key keeps the later value. kvps.Clear creates _kvps when needed before it is used
    /// directly below.
    /// </summary>
    public void OnAfterDeserialize()
    {
        kvps.Clear();
        for (int i = 0; i < keys.Count; ++i)
        {
            values[i].Load();
            _kvps[keys[i]] = values[i];
        }
    }

    #endregion
}

public class SpecializedCardAnimRegistry : MonoBehaviour
{
    [SerializeField] public AnimSequenceMap prevMoverMap = new AnimSequenceMap();

    public bool HasSequence(MoverType type)
    {
        return prevMoverMap.ContainsKey(type);
    }

    public CardAnimSequence GetSequence(MoverType type)
    {
        // Indexes directly, so a missing type throws; HasSequence checks first.
        return prevMoverMap[type];
    }
}
