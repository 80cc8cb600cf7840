// Stand-in for the Unity engine: EventSystem, the current input module, selection and UI raycasts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private BaseInputModule module;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject { get; private set; }

        public BaseInputModule currentInputModule
        {
            get
            {
                if (module == null || !module.isActiveAndEnabled)
                    module = GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);
                return module;
            }
        }

        /// <summary>
        /// Only stores the object; Unity's EventSystem also sends deselect to the old selection and
        /// select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId)
        {
            var m = currentInputModule;
            return m != null && m.IsPointerOverGameObject(pointerId);
        }

        /// <summary>
        /// Hits stay in the order the raycasters add them; Unity sorts all the hits afterwards.
        /// </summary>
        internal void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.all.OrderByDescending(r => r.sortOrder).ToList())
            {
                if (raycaster != null && raycaster.IsActive())
                    raycaster.Raycast(eventData, raycastResults);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            var m = currentInputModule;
            if (m != null)
                m.Process();
        }
    }
}
