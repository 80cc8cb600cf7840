using UnityEngine;

/// <summary>
/// Logs the mouse position in screen pixels on each left-button press.
/// </summary>
public class LogClickScreenPosition : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log(string.Format("Click Screen Position: {0}", Input.mousePosition));
        }
    }
}
