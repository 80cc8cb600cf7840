/*
 * Serializable display toggles for an item set, one each for showing items, costs and dates.
 */
using CardDatabase.DataAccess;
using Rainier.Configurations;
using UnityEngine;

namespace _Rainier.Scripts.Config.Implementations
{
    [System.Serializable]
    public struct ItemSetGUIData
    {
        public bool showItems;
        public bool showCosts;
        public bool showDates;
    }
}
