/*
 * A Unity component whose Start and Update callbacks contain no statements.
 */
using RainierClientSDK;
using LANNOLIXExtensions;
using SharedSDKUtils;
using UnityEngine;

public class LevelXpMeter : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
