/*
 * Shuffles in two forms, an IEnumerator coroutine that signals completion through
 * onShuffleComplete and an immediate form, and both take a list of excluded indices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IShuffleable
{
    public IEnumerator Shuffle(List<int> excludedIndices, bool shuffleBeforeMovement, Action onShuffleComplete);
    public void ShuffleImmediate(List<int> excludedIndices, bool shuffleBeforeMovement);
}
