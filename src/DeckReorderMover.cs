using UnityEngine;

/// <summary>
/// Does nothing.
/// </summary>
public class DeckReorderMover : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
