using System;
using LANNOLIX.Utils;
using UnityEngine;

/// <summary>
/// Abstract subclass of <see cref="CurvedPathLayoutGroup{T}"/>, implementing methods
/// for evaluating position <see cref="xCurve"/> and <see cref="yCurve"/>, default animation curves
/// </summary>
/// <typeparam name="T">Type of element which is getting its position defined on the Curved Path</typeparam>
public abstract class AnimationCurvePathLayoutGroup<T> : CurvedPathLayoutGroup<T>
    where T : MonoBehaviour
{
    /// <summary>
    /// Animation curve for getting x position over period (0,1)
    /// </summary>
    [SerializeField]
    private AnimationCurve xCurve;

    /// <summary>
    /// Animation curve for getting y position over period (0,1)
    /// </summary>
    [SerializeField]
    private AnimationCurve yCurve;

    /// <summary>
    /// Evaluates the path
    /// </summary>
    /// <param name="pctProgress">Value between 0-1 representing the percentage progression along the Y axis.</param>
    /// <returns></returns>
    protected override Vector3 GetEvaluatedPosition(float pctProgress)
    {
        // The curves are expected to cover 0 to 1; the returned point is used directly as the
        // anchored position.
        return new Vector2(xCurve.Evaluate(pctProgress), yCurve.Evaluate(pctProgress));
    }
}
