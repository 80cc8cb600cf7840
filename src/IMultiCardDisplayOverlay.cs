using System.Collections.Generic;
using RainierClientSDK;
using UnityEngine;

public interface IMultiCardDisplayOverlay
{
    /// <summary>
    /// Use this method to setup and display a list of cards.
    /// </summary>
    public void ShowCardGridInspectionOverlay(List<Card3D> cardsToShow);
    
    /// <summary>
    /// close the overlay by though the internal drag away state change.
    /// </summary>
    public void CloseInspectionGrid();

    /// <summary>
    /// Check if the grid overlay is fully open.
    /// </summary>
    public bool IsInspectionGridOpen();
}
