/*
 * Moves a card toward a target transform with exponential easing. Each frame, position, rotation
 * and scale each cover a fraction of the remaining gap, set by the frame time and the speed
 * factors. The starting state is read from the positioner on Play, and the loop runs as a
 * coroutine on the positioner itself. With autoComplete, it finishes once position and scale equal
 * the target and rotation is within 0.01 degrees; otherwise it runs until Stop or Finish.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class CardAnimLerp : CardTransformAnimation
{
    public Space transformSpace = Space.Self;

    public bool autoComplete = true;

    public float speedFactor = 1f;
    public float positionSpeedFactor = 1f;
    public float rotationSpeedFactor = 1f;
    public float scaleSpeedFactor = 1f;

    public TransformData targetTransform = new TransformData();
    private TransformData currentTransform = new TransformData();

    private Coroutine movementCo = null;

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        PullTransformState();

        // A coroutine cannot run on an inactive object, so the step completes without moving the
        // card.
        if (!positioner.gameObject.activeInHierarchy)
        {
            Complete();
            return;
        }
        
        movementCo = positioner.StartCoroutine(MoveToTarget());
    }

    public override void Stop()
    {
        base.Stop();
        ClearCo();
    }

    /// <summary>
    /// Captures the positioner's current transform state as the starting point of the lerp.
    /// </summary>
    public void PullTransformState()
    {
        if (transformSpace == Space.Self)
        {
            currentTransform.position = positioner.localPosition;
            currentTransform.rotation = positioner.localRotation;
        }
        else
        {
            currentTransform.position = positioner.worldPosition;
            currentTransform.rotation = positioner.worldRotation;
        }

        // Scale is always taken as local scale, even in World space.
        currentTransform.scale = positioner.localScale;
    }

    void ClearCo()
    {
        if (movementCo != null)
        {
            positioner.StopCoroutine(movementCo);
            movementCo = null;
        }
    }

    /// <summary>
    /// Stops the coroutine and completes; MoveToTarget calls this itself once the target is
    /// reached.
    /// </summary>
    public virtual void Finish()
    {
        ClearCo();
        Complete();
    }

    // The primary logic loop to move the card.
    IEnumerator MoveToTarget()
    {
        bool running = true;

        while (running)
        {
            // The lerp factor is deltaTime times the speed factors. At 60 fps with all factors at
            // 1 it is about 0.0167, so each frame closes about 1.7% of the gap; a factor of 1 or
            // more snaps straight to the target.
            currentTransform.position = Vector3.Lerp(currentTransform.position, targetTransform.position, Time.deltaTime * speedFactor * positionSpeedFactor);
            currentTransform.rotation = Quaternion.Slerp(currentTransform.rotation, targetTransform.rotation, Time.deltaTime * speedFactor * rotationSpeedFactor);
            currentTransform.scale = Vector3.Lerp(currentTransform.scale, targetTransform.scale, Time.deltaTime * speedFactor * scaleSpeedFactor);

            if (transformSpace == Space.Self)
            {
                positioner.SetLocalTransform(currentTransform.position, currentTransform.rotation, currentTransform.scale);
            }
            else
            {
                positioner.SetWorldTransform(currentTransform.position, currentTransform.rotation);
                positioner.localScale = currentTransform.scale;
            }

            // The check runs after the yield, so the last step is shown for a frame before Finish.
            yield return null;

            if (autoComplete)
            {
                // Unity's Vector3 equality is approximate, so the easing approach eventually
                // counts as equal.
                if (currentTransform.position == targetTransform.position)
                {
                    if (Quaternion.Angle(currentTransform.rotation, targetTransform.rotation) <= .01f)
                    {
                        if (currentTransform.scale == targetTransform.scale)
                        {
                            running = false;
                            Finish();
                        }
                    }
                }
            }
        }
    }
}
