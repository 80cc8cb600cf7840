/*
 * Deactivates its own GameObject in Awake, without checking any condition.
 */
using UnityEngine;

public class DisableOnNonDebug : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
