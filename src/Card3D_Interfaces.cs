using System.Collections.Generic;
using CardDatabase.DataAccess;
using MatchLogic;
using RainierClientSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// this holder does not support placeholder pagination.
/// </summary>
public interface IReorderableCardHolder
{
    /// <summary>
    /// Issues from the pager will be reported back through the MatchSystem as debug messages
    /// </summary>
    public System.Func<bool> ReorderCards(List<CardReorderInfo> reorderedCards);
}

/// <summary>
/// Node group / holder does support placeholder pagination.
/// </summary>
public interface IRequiresInsertPreparation
{
    /// <summary>
    /// gets the holder ready for card insertion at / near the relevant index points
    /// </summary>
    public System.Func<bool> PrepareForInsertion(List<KeyValuePair<int, string>> insertIndices);

    /// <summary>
    /// Called after insertion finishes. It returns false and fills issueNotes when the holder is
    /// not in the expected state.
    /// </summary>
    public bool ValidateCompletedInsertion(out string issueNotes);
}

/// <summary>
/// Node group / holder does support placeholder pagination.
/// </summary>
public interface IRequiresRemovalPreparation
{
    /// <summary>
    /// gets the holder ready for card removals at / near the relevant index points
    /// </summary>
    public System.Func<bool> PrepareForRemoval(List<KeyValuePair<int, string>> removalIndexes);

    /// <summary>
    /// Called after removal finishes. It returns false and fills issueNotes when the holder is not
    /// in the expected state.
    /// </summary>
    public bool ValidateCompletedRemoval(out string issueNotes);
}
