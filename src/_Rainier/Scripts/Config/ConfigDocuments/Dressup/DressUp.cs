using System;
using System.Collections.Generic;
using SharedSDKUtils;

namespace _Rainier.Scripts.Config.ConfigDocuments.Dressup
{
    /// <summary>Starter outfit templates: several looks, each a list of slots with the values allowed in it.</summary>
    [Serializable]
    public class DressUp
    {
        public List<DressUpLook> entries = new List<DressUpLook>();
    }

    [Serializable]
    public class DressUpLook
    {
        public AvatarLookType lookType;
        public List<DressUpEntry> entries = new List<DressUpEntry>();
    }

    /// <summary>One slot of a look: the values it may take (empty: any from the compendium), and whether "none" is allowed.</summary>
    [Serializable]
    public class DressUpEntry
    {
        public AvatarCustomizationType type;
        public List<string> validEntries = new List<string>();
        public bool allowNone;
    }
}
