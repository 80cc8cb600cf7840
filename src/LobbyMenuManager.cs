/*
 * Exposes a button prefab and a scroller content transform to the inspector; Start, Update and
 * PopulatePlayerList contain no statements.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LobbyMenuManager : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Transform scrollerContent;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void PopulatePlayerList()
    {
    }
}
