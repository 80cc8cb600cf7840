using TMPro;
using UnityEngine;

// This is just a class to hold a reference to a marker target. That's it. Nothing fancy.
public class SelectionMarkerTargetRef : MonoBehaviour {

    /// <summary>
    /// The assigned target is held in this field only; nothing in this class reads it.
    /// </summary>
    public Transform markerTarget;

}
