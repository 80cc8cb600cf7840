using System;
using Rainier.Deck.DeckValidation;
using SharedSDKUtils.DeckValidation;
using LANNOLIX.Collections.Reorderable;
using UnityEngine;


[System.Serializable]
public class DeckValidState2StringMap : ReorderableDictionary<DeckValidationService.DeckValidState, string, DeckValidState2StringMap.Kvp>
{
    [System.Serializable]
    public class Kvp : BKvp
    {}

    /// <summary>
    /// Generates the next unique key for use in the dictionary in the case that the duplicate key has already 
    /// been specified.
    /// </summary>
    /// <param name="duplicateKey">The key that is duplicate.</param>
    /// <returns>The next available unique key in the dictionary.</returns>
    public override DeckValidationService.DeckValidState GetUniqueKey(DeckValidationService.DeckValidState duplicateKey)
    {
        // Proposes the next enum value by integer. It can produce a value that has no named
        // member.
        return (DeckValidationService.DeckValidState)((int)duplicateKey + 1);
    }   
}
