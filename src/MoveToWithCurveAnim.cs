/*
 * Moves the object's world position toward ToPosition, starting from where it is when Play is
 * called, by tweening a value from 0 to 1 over Duration after Delay. Each tween update maps that
 * value through one curve for all axes, or one curve per axis when SeparateAxis is set. It can
 * also add Perlin noise that fades out at both ends. The optional completion command runs once
 * when the tween finishes. Destroying the object, or disabling it when PlayOnEnable is set, kills
 * the tween and puts the object back at its start position.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using LANNOLIX.Commands;
using LANNOLIX.Localization.Api;
using UnityEngine;

public class MoveToWithCurveAnim : MonoBehaviour
{
    public float Duration = 0.5f;
    public float Delay = 0f;
    public Vector3 ToPosition = Vector3.one;

    public AnimationCurve MoveXCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve MoveYCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve MoveZCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public bool SeparateAxis = false;

    public bool Noise = true;
    public float NoiseFrequency = 0.5f;
    /// <summary>
    /// Peak noise per axis. The noise term is scaled by sin(pi * t), which is 0 at t = 0 and t = 1
    /// and full at t = 0.5, so the start and end points are unaffected.
    /// </summary>
    public Vector3 NoiseAmount = Vector3.zero;

	private Vector3 _originalPos = Vector3.zero;
	public bool PlayOnEnable = false;
	private Tweener _tweener=null;
    private ICommand onCompleteCommand;
    private TweenCallback onCompleteCallback;
    private DOSetter<float> onUpdateCallback;


    void OnEnable()
	{
		if (PlayOnEnable)
		{
			Play();
		}
	}

    /// <summary>
    /// Clears the command after running it, so it fires at most once per Play.
    /// </summary>
    void OnCompleteCallback()
    {
        if (onCompleteCommand != null)
        {
            onCompleteCommand.Execute();
            onCompleteCommand = null;
        }
    }
	
	public void Play(ICommand onCompleteCB = null)
	{
		// The delegates are created once and reused across plays.
		if (this.onCompleteCallback == null)
		{
			onCompleteCallback = OnCompleteCallback;
		}
		if (this.onUpdateCallback == null)
		{
			onUpdateCallback = DoTweenUpdate;
		}
        this.onCompleteCommand = onCompleteCB;

        // A running tween is killed and the start is taken from the current position, so replaying
        // mid-flight begins from wherever the object stopped.
        if (_tweener != null)
        {
            _tweener.Kill();
        }
        _originalPos = this.transform.position;
		// A new random Perlin row on each play gives each run a different wobble.
		random = UnityEngine.Random.value * 100;

		_tweener = DOTween.To(this.onUpdateCallback, 0f, 1f, this.Duration)
            .SetDelay(this.Delay)
            .OnComplete(this.onCompleteCallback);
    }
	
	private float random = 0;
    private void DoTweenUpdate(float val)
    {
        Vector3 noise = Vector3.zero;

        if (this.Noise)
        {
            // Perlin output, roughly 0 to 1, is shifted and doubled into about -1 to 1 before it
            // is scaled by NoiseAmount.
            noise = ((Mathf.PerlinNoise(random, val * this.NoiseFrequency) - 0.5f) * 2f * this.NoiseAmount * (Mathf.Sin(Mathf.PI * val)));
        }

        if (SeparateAxis)
        {
            float curveValX = this.MoveXCurve.Evaluate(val);
            float curveValY = this.MoveYCurve.Evaluate(val);
            float curveValZ = this.MoveZCurve.Evaluate(val);

            // The unclamped lerp lets curve values outside 0 to 1 overshoot past either end point.
            this.transform.position = new Vector3(
                Mathf.LerpUnclamped(_originalPos.x, ToPosition.x, curveValX),
                Mathf.LerpUnclamped(_originalPos.y, ToPosition.y, curveValY),
                Mathf.LerpUnclamped(_originalPos.z, ToPosition.z, curveValZ)
            ) + noise;
        }
        else
        {
            // Without SeparateAxis, MoveXCurve drives all three axes.
            float curveVal = this.MoveXCurve.Evaluate(val);

            this.transform.position = Vector3.LerpUnclamped(_originalPos, ToPosition, curveVal) + noise;
        }
    }
	
	private void OnDisable()
	{
        if (PlayOnEnable)
        {
            if (_tweener != null)
            {
                _tweener.Kill();
            }
            transform.position = _originalPos;
        }
	}
	
	void OnDestroy()
    {
        transform.position = _originalPos;
        if (_tweener != null)
        {
            _tweener.Kill();
        }
    }
}
