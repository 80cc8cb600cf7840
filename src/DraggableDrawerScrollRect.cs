using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Custom scroll rect to overwrite the OnDrag and OnEndDrag ( and begin & initializeDrag) handling to be handled by DraggableDrawer component
/// Note that the InitializePotential drag is used because no other drag interfaces are receiving event call until a threshold is met.
/// </summary>
public class DraggableDrawerScrollRect : ScrollRect
{
    private DraggableDrawer dragDrawer;

    protected override void Awake()
    {
        base.Awake();
        // Requires a DraggableDrawer on this object or a parent; without one every drag callback
        // throws.
        dragDrawer = GetComponentInParent<DraggableDrawer>();
    }
    public override void OnBeginDrag(PointerEventData eventData)
    {
        dragDrawer.OnBeginDrag(eventData);
    }
    public override void OnInitializePotentialDrag(PointerEventData eventData)
    {
        dragDrawer.OnInitializePotentialDrag(eventData);
    }
    public override void OnDrag(PointerEventData eventData)
    {
        dragDrawer.OnDrag(eventData);
    }
    public override void OnEndDrag(PointerEventData eventData)
    {
        dragDrawer.OnEndDrag(eventData);
    }
}
