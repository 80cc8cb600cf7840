/*
 * An entity selection overlay that supplies its reparent temp hand as the IHandProvider hand and
 * always reports a temporary card owner.
 */
using UnityEngine;

public class AttachedCardSelectionMenu : EntitySelectionOverlay, IHandProvider
{
    [SerializeField] private ReparentHandController tempHand;
    public ReparentHandController TempHand { get { return tempHand; } }

    public HandController Hand
    {
        get
        {
            return tempHand;
        }
    }

    public override bool MenuHasTemporaryCardOwner
    {
        get
        {
            return true;
        }
    }

    public override bool AllowBigCardInspection
    {
        get
        {
            return true;
        }
    }

    public override void OnTimeExpired()
    {
        // Dragged cards are recalled before the base timeout handling runs.
        TempHand.RecallDraggedCards();
        base.OnTimeExpired();
    }
}
