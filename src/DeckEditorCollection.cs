using CardDatabase.DataAccess;
using LANNOLIX.Localization;
using LANNOLIX.Rainier.Config;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using MaterialUI;
using UnityEngine.UI;

/// <summary>
/// Only holds the slot prefab reference; its Start and Update do nothing.
/// </summary>
public class DeckEditorCollection : MonoBehaviour
{
    [Header("Prefabs")]
    [SerializeField] CardInCollectionSlot slotPrefab = null;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
