/*
 * Single parameterless call asking a listener to refresh itself.
 */
using UnityEngine;

public interface IRefreshableListener
{
    public void RefreshListener();
}
