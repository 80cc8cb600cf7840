/*
 * Abstract MonoBehaviour contract for a layout-specific view that a BattleMenu drives through
 * open, close, leave and return hooks.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BattleMenuCustomView : MonoBehaviour
{
    public abstract void OnOpen(BattleMenu PreviousMenu);
    public abstract void OnClose(BattleMenu NextMenu);
    public abstract void OnLeave(BattleMenu NextMenu);
    public abstract void OnReturn(BattleMenu PreviousMenu);

    /// <summary>
    /// Yields nothing by default; subclasses override it to expose their server action senders.
    /// </summary>
    public virtual IEnumerable<IServerActionSender> GetServerActionSenders()
    {
        yield break;
    }
}
