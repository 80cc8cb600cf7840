/*
 * Reuses PositionCardInRect placement unchanged under a separate type.
 */
using UnityEngine;

public class CardInspectionMover : PositionCardInRect
{
}
