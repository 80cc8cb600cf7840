using UnityEngine;

/// <summary>
/// This is mostly intended only for Card Mover testing,
/// And may not function for anything else. Most CardPositioners otherwise
/// Expect functioning ActiveControllers
/// </summary>
public class MockActiveSlot : ActiveController
{
    [SerializeField]
    private Card3D defaultCard; 

    private void Start()
    {
        // Takes ownership of the default card at start so that a mover has a slot to work with.
        defaultCard.SetOwnership(this, false, false, false, false);
    }
}
