/*
 * Receives the clip's renamed Complete animation event and forwards it to OnComplete if one is
 * set.
 */
using System;
using UnityEngine;

public class CardAnimClipTrigger : MonoBehaviour
{
    public Action OnComplete;

    public void Complete()
    {
        if (OnComplete != null)
            OnComplete();
    }
}
