/*
 * Holds one empty method, so invoking it changes nothing.
 */
using UnityEngine;

public class ScreenFlashFinished : MonoBehaviour
{
    void ScreenFlashFinishedEvent()
    {
        // Empty
    }
}
