/*
 * Rotates a chosen transform about its Y axis: by horizontal pointer drag when canDragRotate is
 * set, and otherwise at a constant passive speed per second. Passive rotation pauses only while a
 * drag that actually began is in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DeckCustomizationDragToRotate : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
   public bool hasPassiveRotation = false;
   public bool canDragRotate = false;
   public float passiveRotationSpeed = 10f;
   private Transform rotateObj;
   private float dragDistance;
   private bool isDragging;

   public void SetSelectedObj(Transform newSelection)
   {
      rotateObj = newSelection;
   }

   public void OnBeginDrag(PointerEventData _EventData)
   {
      if (rotateObj == null || !canDragRotate)
         return;

      isDragging = true;
      dragDistance = 0f;
   }

   public void OnDrag(PointerEventData _EventData)
   {
      if (rotateObj == null || !canDragRotate)
         return;

      // Holds only the latest frame's delta, not an accumulated distance. Dragging right by 5
      // pixels rotates -5 degrees.
      dragDistance = _EventData.delta.x;
      rotateObj.Rotate(0, -dragDistance, 0);
   }

   public void OnEndDrag(PointerEventData _EventData)
   {
      // Clears the flag even if the drag was refused, which is harmless because OnBeginDrag never
      // set it.
      isDragging = false;
   }

   public void Update()
   {
      if (rotateObj != null && !isDragging && hasPassiveRotation)
      {
         rotateObj.Rotate(0, passiveRotationSpeed * Time.deltaTime, 0);
      }
   }
}
