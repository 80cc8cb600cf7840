/*
 * Holds the data each card-group tab reports (index, player and card names) and defines a tab that
 * can join a shared toggle group and exposes a RectTransform for the selection marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fields can only be set through the constructor, so a value stays fixed once built.
/// </summary>
public struct CardGroupTabInfo
{
    public int TabIndex { get; private set; }
    public PlayerID WhichPlayer { get; private set; }
    public IReadOnlyList<string> CardsInGroup { get; private set; }

    public CardGroupTabInfo(int tabIndex, PlayerID whichPlayer, IReadOnlyList<string> cardsInGroup)
    {
        this.TabIndex = tabIndex;
        this.WhichPlayer = whichPlayer;
        this.CardsInGroup = cardsInGroup;
    }
}

public class CardGroupCategoryTab : GenericFilterTab<CardGroupTabInfo>, ISelectionMarkerTargetProvider
{
    [SerializeField] private RectTransform selectionMarkerTarget;
    [SerializeField] private ImprovedToggle linkedToggle;

    public void LinkToggleToToggleGroup(ImprovedToggleGroup group)
    {
        linkedToggle.SetParentGroup(group);
    }

    /// <summary>
    /// Gives the marker this tab's configured RectTransform to move to.
    /// </summary>
    public RectTransform GetTarget()
    {
        return selectionMarkerTarget;
    }
}
