/*
 * Loads the latest expansion's logo. It first waits until the shop screen's static latest
 * expansion id is non-empty, then loads through the expansion naming and raises onLoadComplete.
 * Loading starts on Awake when beginLoadOnAwake is set, or whenever LoadLatestExpansion is called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class LatestExpansionLogoLoader : ExpansionLogoLoader
{
    [SerializeField] private bool beginLoadOnAwake;
    [SerializeField] private UnityEvent onLoadComplete;

    private WaitUntil waitUntilExpansionIdLoaded =
        new WaitUntil(() => !string.IsNullOrEmpty(ShopPageExpansionsScreen.latestExpansionId));

    protected override void Awake() {
        base.Awake();
        if (beginLoadOnAwake) {
            LoadLatestExpansion();
        }
    }

    public void LoadLatestExpansion() {
        StartCoroutine(LoadLatestExpansionRoutine());
    }

    IEnumerator LoadLatestExpansionRoutine() {
        yield return waitUntilExpansionIdLoaded;
        // base.Load resolves to ExpansionLogoLoader.Load, which adds the expansion prefix and the
        // language suffix. onLoadComplete fires whether or not the load succeeded.
        base.Load(ShopPageExpansionsScreen.latestExpansionId, (b) => { onLoadComplete.Invoke(); });
    }
}
