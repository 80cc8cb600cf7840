using System.Collections;
using System.Collections.Generic;
using TMPro;
using LANNOLIX.Tests.Perf;
using UnityEngine;

/// <summary>
/// Example implementation of performance test scene. This test can be placed inside of Android & Such
/// to get realtime data across multiple scenes
/// </summary>
public class ExamplePerfTest : AbstractPerfTestScene
{
    [SerializeField]
    private TMP_Text _myText;

    [SerializeField]
    private string _myMessage;

    [SerializeField]
    private TMP_Text _fpsReport;

    [SerializeField]
    private float _secondsToWait = 1.0f;

    /// <summary>
    /// Shows a message, waits, then completes the test; ReportResults then logs the
    /// frames-per-second summary.
    /// </summary>
    protected override void Initialize()
    {
    }

    protected override void Run()
    {
        if (_myText)
        {
            // An empty message falls back to "Hello World".
            _myText.text = string.IsNullOrEmpty(_myMessage) ? "Hello World" : _myMessage;
        }
        StartCoroutine(WaitThenFinish(_secondsToWait));
    }

    /// <summary>
    /// Simulate doing something with the pulse results
    /// 
    /// In here we will write out a log, log to the UI, take a screenshot etc.
    /// </summary>
    protected override IEnumerator ReportResults()
    {
        Debug.Log("Simulate Implement Report Results here eg : Screenshots, log output, etc.");
        // Fixed two-second pause to stand in for report work such as taking screenshots.
        yield return new WaitForSeconds(2.0f);
        Debug.Log(framesPerSecond.Report());
        yield return null;
        Debug.Log("Done simulating report.");
    }

    /// <summary>
    /// Helper method which will simulate your scenes "running" which gives you the pulse results
    /// 
    /// After which you should call "Complete" and it will prepare and publish your results eventually calling
    /// the ReportResults method for any extra steps you wish to take before finishing.
    /// </summary>
    protected IEnumerator WaitThenFinish(float secondsToWait)
    {
        yield return new WaitForSeconds(secondsToWait);
        // Waits until Complete has finished, which leads to ReportResults.
        yield return Complete();
    }
}
