/*
 * Serializable store of deck customization data. The outer list is indexed by
 * DeckCustomizationType. Lookups go by type, by JSON report, or per type by asset name.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class DeckCustomizationShopInventory
{
   [SerializeField]
   public List<List<DeckCustomizationData>> customizationsByType;

   public List<DeckCustomizationData> GetListForType(DeckCustomizationType type)
   {
      // None returns a new empty list. Any other type returns the stored list itself.
      if (type == DeckCustomizationType.None)
      {
         return new List<DeckCustomizationData>();
      }

      return customizationsByType[(int)type];
   }

   public string GetReport()
   {
      return JsonConvert.SerializeObject(this);
   }

   /// <summary>
   /// Builds maps only for the first three type lists. Dictionary.Add throws on a duplicate
   /// AssetName within one type.
   /// </summary>
   public Dictionary<string, DeckCustomizationData>[] GetCustomizationAssetNameMap()
   {
      var map = new Dictionary<string, DeckCustomizationData>[3];
      for (var i = 0; i < 3; i++)
      {
         map[i] = new Dictionary<string, DeckCustomizationData>();
         foreach (DeckCustomizationData data in this.customizationsByType[i])
         {
            map[i].Add(data.AssetName, data);
         }
      }
      return map;
   }
}
