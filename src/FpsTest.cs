/*
 * Creates a frames-per-second component on a new empty game object at Start, writes its report to
 * the text field every frame, and resets it from OnResetPressed.
 */
using TMPro;
using LANNOLIX.Tests.Perf;
using UnityEngine;

public class FpsTest : MonoBehaviour
{
    private FramesPerSecond _framesPerSecond;

    [SerializeField]
    private TMP_Text _displayText;

    void Start()
    {
        _framesPerSecond = new GameObject().AddComponent<FramesPerSecond>();
    }

    void Update()
    {
        _displayText.text = _framesPerSecond.Report();
    }

    public void OnResetPressed()
    {
        _framesPerSecond.ResetValues();
    }
}
