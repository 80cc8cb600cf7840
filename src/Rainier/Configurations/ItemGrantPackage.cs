/*
 * Serializable item grants: a package holds an array, and each grant pairs an item string with a
 * count.
 */
using System;
using LANNOLIXExtensions;

namespace Rainier.Configurations
{
    [Serializable]
    public struct ItemGrantPackage
    {
        public ItemGrant[] items;
    }

    [Serializable]
    public struct ItemGrant
    {
        public string item;
        public int count;
    }
}
