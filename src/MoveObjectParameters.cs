/*
 * Wraps one Transform, which is set by the constructor and stays publicly writable.
 */
using UnityEngine;

public class MoveObjectParameters
{
   public Transform _moveObjectTransform;

    public MoveObjectParameters(Transform tm)
    {
        _moveObjectTransform = tm;
    }
}
