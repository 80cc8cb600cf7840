/*
 * A manual test harness: loads a fixed bundle into a card loader at start, and on each press of L
 * it unloads the bundle and starts the load again.
 */
using LANNOLIX.AssetBundleSystem;
using UnityEngine;

public class CardGraphicLoadTest : MonoBehaviour
{
    [SerializeField] private string bundleName = "sm9_en_001";
    [SerializeField] private CardBasicGraphicLoader loader;

    private void Start()
    {
        loader.StartLoad(bundleName, null, null, true);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            loader.UnloadBundle(false, false,true);
            loader.StartLoad(bundleName, null, null, true);
        }
    }
}
