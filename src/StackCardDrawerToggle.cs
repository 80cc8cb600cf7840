/*
 * Component whose Start and Update are empty, so it does nothing at runtime.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StackCardDrawerToggle : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
