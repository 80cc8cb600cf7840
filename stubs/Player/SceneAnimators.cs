// Stand-in for the engine's player: the Animator controllers that the start-up scene's objects hold, as a scene file names them.
using UnityEngine;

namespace Player
{
    public static partial class SceneContent
    {
        /// <summary>
        /// An overlay or panel shown and hidden through AnimatedSetActive gets the canvas group's show/hide controller; the
        /// tutorial's Animator stays off in the scene (FTUEManager loads its controller and enables it once the main menu
        /// is up).
        /// </summary>
        private static void SetUpAnimators(GameObject root)
        {
            SetUpShowHide(root);
            root.GetComponentInChildren<FTUEManager>(true).GetComponent<Animator>().enabled = false;
        }

        /// <summary>What the scene shows and hides through AnimatedSetActive runs the canvas group's show/hide controller.</summary>
        private static void SetUpShowHide(GameObject root)
        {
            var visibility = Resources.Load<RuntimeAnimatorController>("AnimatorControllers/CanvasGroupVisibility");
            foreach (var shown in root.GetComponentsInChildren<AnimatedSetActive>(true))
                shown.GetComponent<Animator>().runtimeAnimatorController = visibility;
        }
    }
}
