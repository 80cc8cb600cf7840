using UnityEngine;
using Jacovone;

/// <summary>
/// Uses a pathmagic controlled to sample a curve and scale a target object while moving
/// </summary>
[RequireComponent(typeof(PathMagic))]
[ExecuteInEditMode]
public class PathScaleHelper : MonoBehaviour
{
    [SerializeField]
    private PathMagic    myPath;

    [Header("Debug Scale Settings")]
    /// <summary>
    /// The scale to use when animating control outside of game execution
    /// </summary>
    [SerializeField]
    private Vector3      debugStartScale  = Vector3.zero;

    /// <summary>
    /// The scale to use when animating control outside of game execution
    /// </summary>
    [SerializeField]
    private Vector3      debugEndScale    = Vector3.zero;

    [SerializeField]
    private AnimationCurve scaleCurve;

    private Vector3      startScale       = Vector3.one;
    private Vector3      endScale         = Vector3.one;

    public void Setup(Vector3 initStartScale, Vector3 initEndScale)
    {
        startScale = initStartScale;
        endScale = initEndScale;
    }
    public void SetEndScale()
    {
        if (myPath == null || myPath.Target == null)
        {
            return;
        }

        myPath.Target.localScale = endScale;
    }

    private void Update()
    {
        if (myPath == null || myPath.Target == null)
        {
            return;
        }

        // In edit mode the debug scales are used, so the path can be previewed without calling
        // Setup.
        if (Application.isEditor && !Application.isPlaying)
        {
            myPath.Target.localScale = Vector3.Lerp(debugStartScale, debugEndScale, scaleCurve.Evaluate(myPath.CurrentPos));
        }
        else
        {
            // The path's CurrentPos is the input to the curve, and the curve result blends the
            // start and end scales.
            myPath.Target.localScale = Vector3.Lerp(startScale, endScale, scaleCurve.Evaluate(myPath.CurrentPos));
        }
    }

}
