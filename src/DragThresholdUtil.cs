/*
 * Keeps the EventSystem's pixel drag threshold scaled to screen DPI by polling from a coroutine
 * every few seconds instead of every frame.
 */
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragThresholdUtil : MonoBehaviour
{
    [HeaderAttribute("Used to update EventSystem with dynamic DPI based dragThreshold")]
    [SerializeField]
    [Tooltip("Seconds between checking for DPI change to reduce calls")]
    private int checkEveryXSeconds = 10;
    [SerializeField]
    private int minDragPixelThreshold = 15;

    /// <summary>
    /// Baseline DPI: at 160 dpi the threshold equals the minimum; for example, a minimum of 15 at
    /// 320 dpi gives (int)(15*320/160)=30.
    /// </summary>
    private const float DPIDivisor = 160f;
    
    private void Start()
    {
        // The serialized values are copied into the coroutine once at Start, so later Inspector
        // edits do not reach it.
        AnywhereCoroutine.Instance.Run(YieldCommand.Obtain<int, int>(checkEveryXSeconds, minDragPixelThreshold, UpdateDragThresholdChecker), true);
    }

    private static System.Collections.IEnumerator UpdateDragThresholdChecker(int checkSeconds, int minDragThreshold)
    {
        float lastDPI = 0;
        WaitForSeconds checkAwait = new WaitForSeconds(checkSeconds);
        while (true)
        {
            // Mathf.Max keeps the minimum when Screen.dpi is low or reports 0.
            int newDragThreshold = Mathf.Max(minDragThreshold, (int)(minDragThreshold * Screen.dpi / DPIDivisor));
            // The threshold is written on the first pass because lastDPI starts at 0, again when
            // the DPI changes, and again whenever something else has overwritten
            // pixelDragThreshold.
            if (lastDPI == 0 || lastDPI != Screen.dpi || EventSystem.current.pixelDragThreshold != newDragThreshold)
            {
                lastDPI = Screen.dpi;
                EventSystem.current.pixelDragThreshold = newDragThreshold;
            }
            
            yield return checkAwait;
        }
    }
}
