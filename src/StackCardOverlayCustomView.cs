/*
 * Base contract for stack card overlay views: subclasses bind to a parent overlay and card,
 * respond to the status panel, and supply an action list refresh command. Overriding SetIsMyTurn
 * is optional.
 */
using System;
using LANNOLIX.Commands;
using UnityEngine;

public abstract class StackCardOverlayCustomView : BattleMenuCustomView
{
    public abstract void SetupWithParentCard(StackCardOverlay parentOverlay, Card3D parentCard);
    public abstract void OnStatusPanelOpen();
    public abstract void OnStatusPanelClose();
    
    public abstract bool HasActionList { get; }

    public abstract ICommand GetActionListRefreshCommand();

    public virtual void SetIsMyTurn(Func<bool> isMyTurn) { }
}
