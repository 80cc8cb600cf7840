/*
 * Pins the object's world rotation every frame to a fixed Euler angle, converted once per enable,
 * regardless of how its parents rotate.
 */
using UnityEngine;

public class ForcedWorldRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 maintainWorldRotation = Vector3.zero;
    private Quaternion cachedWorldRotation;
    void OnEnable()
    {
        cachedWorldRotation = Quaternion.Euler(maintainWorldRotation);
    }
	
	// Update is called once per frame
	void Update ()
    {
        transform.rotation = cachedWorldRotation;
	}
}
