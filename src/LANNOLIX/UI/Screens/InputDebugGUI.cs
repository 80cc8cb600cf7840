/*
 * Draws a debug overlay on every OnGUI pass. It raycasts the attached GraphicRaycaster at the
 * mouse position and lists, in a red box, the number of UI hits followed by each hit object's
 * name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;


namespace LANNOLIX.UI.Screens
{
	[RequireComponent(typeof(GraphicRaycaster))]
	public class InputDebugGUI : MonoBehaviour
	{
        private GraphicRaycaster _raycaster;

		void Awake ()
		{
            _raycaster = this.GetComponent<GraphicRaycaster>();
		}

        private void OnGUI()
        {
            // GUI.color is global IMGUI state, so it is reset to white after the box to avoid
            // tinting other OnGUI drawing.
            GUI.color = Color.red;
            var hits = RaycastUI();
            GUILayout.BeginVertical("box");
            GUILayout.Label($"{hits.Count}"); 
            foreach (var hit in hits)
            {
                GUILayout.Label(hit.gameObject.name ?? ""); 
            }
            GUILayout.EndVertical();
            GUI.color = Color.white;
        }

        private List<RaycastResult> RaycastUI()
        {
            List<RaycastResult> result = new List<RaycastResult>();
            // Only the pointer position is set on the event data; the raycast fills a new list on
            // each call.
            _raycaster.Raycast(new PointerEventData(EventSystem.current) {position = Input.mousePosition}, result);
            return result;
        }
	}

}
