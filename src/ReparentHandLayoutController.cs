/*
 * Hand layout controller with a single serialized fan layout; every mover it hands out is tagged
 * as a reparent hand slot, and its add and remove hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReparentHandLayoutController : HandLayoutController
{
    [SerializeField] private HandLayoutAsset fanLayoutAsset;
    protected override IEnumerable<HandLayoutAsset> AllLayoutAssets
    {
        get
        {
            yield return fanLayoutAsset;
        }
    }
    
    public override HandLayoutAsset CurrLayout => fanLayoutAsset;

    public override CardMover GetMoverForCard( Card3D card )
    {
        var moverForCard = base.GetMoverForCard( card );
        // Tags reused slots as well as new ones.
        moverForCard.SetMoverType( MoverType.ReparentHandSlot );
        return moverForCard;
    }

    protected override void OnCardAdded( Card3D addedCard )
    {
    }

    protected override void OnCardRemoved( Card3D removedCard )
    {
    }

   
}
