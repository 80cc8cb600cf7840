/*
 * Waits two seconds after Start, then calls TelemetryComponent.GetOperatingSystem once.
 */
using System.Collections;
using UnityEngine;

public class LogSystemInfo : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(logSysInfo());
    }

    public IEnumerator logSysInfo()
    {
        yield return new WaitForSeconds(2f);
        TelemetryComponent.GetOperatingSystem();
    }
}
