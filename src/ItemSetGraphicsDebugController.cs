/*
 * Test harness that, on Start, clones productTemplate under spawnPoint once for each testItems
 * entry and initializes each clone with that item set.
 */
using UnityEngine;

using SharedLogicUtils.source.DataTypes;

public class ItemSetGraphicsDebugController : MonoBehaviour {
    [Header("References")]
    public ItemSetGraphicTemplates itemTemplates;
    public Transform spawnPoint;

    [Header("Templates")]
    public ShopProductController productTemplate;

    [Header("Variables")]
    public ItemSet[] testItems;

    public void Start() {
        SpawnTestItems();
    }

    private void SpawnTestItems() {
        foreach(ItemSet itemSet in testItems) {
            SpawnItem(itemSet);
        }
    }

    private void SpawnItem(ItemSet itemSet) {
        GameObject.Instantiate(productTemplate, spawnPoint).Initialize(itemSet);
    }
}
