/*
 * Cell view that keeps all behavior of CardThumbnailCellView unchanged.
 */
using EnhancedUI.EnhancedScroller;
using PathologicalGames;
using UnityEngine;


public class CardThumbnailCollectionView : CardThumbnailCellView
{
}
