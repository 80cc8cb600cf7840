// Replacement for the maker's collections library: an ordered, editor-reorderable dictionary of key/value pairs, and its inspector attribute.
using System;
using System.Collections.Generic;

namespace LANNOLIX.Collections.Reorderable
{
    [Serializable]
    public abstract class ReorderableDictionary<TKey, TValue, TKvp> : Dictionary<TKey, TValue>
        where TKvp : ReorderableDictionary<TKey, TValue, TKvp>.BKvp
    {
        /// <summary>One entry as the editor lists it.</summary>
        [Serializable]
        public class BKvp
        {
            public TKey Key;
            public TValue Value;
        }

        /// <summary>Read from data, the dictionary holds the entries listed there only (not those its constructor seeds).</summary>
        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing(System.Runtime.Serialization.StreamingContext context) => Clear();

        /// <summary>The key that replaces a key already present when an entry is added in the editor.</summary>
        public virtual TKey GetUniqueKey(TKey duplicateKey)
        {
            return duplicateKey;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute
    {
        public ReorderableAttribute()
        {
        }

        public ReorderableAttribute(string elementNameProperty, string elementNameOverride, string elementIconPath, bool add, bool remove, bool draggable, bool singleLine)
        {
            this.elementNameProperty = elementNameProperty;
            this.elementNameOverride = elementNameOverride;
            this.elementIconPath = elementIconPath;
            this.add = add;
            this.remove = remove;
            this.draggable = draggable;
            this.singleLine = singleLine;
        }

        public string elementNameProperty;
        public string elementNameOverride;
        public string elementIconPath;
        public bool add = true;
        public bool remove = true;
        public bool draggable = true;
        public bool singleLine;
        public bool paginate;
        public bool sortable;
        public string headerName;
    }
}
