using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Like CardAnimTimed, but it tilts its start rotation from the frame-to-frame movement on one
/// axis.
/// </summary>
[Serializable]
public class CardAnimTimedVelocity : CardAnimTimed
{
    public float rotationSpeed = 100.0f; // speed multiplier for rotation
    public UnityEngine.Animations.Axis rotationAxis = UnityEngine.Animations.Axis.Y;

    Vector3 vel;
    Vector3 previousPos;

    public override void Play(CardPositioner positioner)
    {
        base.Play(positioner);

        // set previous position based on the current space
        previousPos = (space == Space.Self) ? positioner.localPosition : positioner.worldPosition;
    }

    protected override void SetTransform(float delta)
    {
        Vector3 currentPos; // new position variable storage placeholder

        // Adjust local/world space parameters
        if (space == Space.Self)
        {
            // store for computation of velocity
            currentPos = positioner.localPosition;

            // Lerps to targetTransform directly, so offset mode and mover adjustments from the
            // base Play are not applied here.
            positioner.SetLocalTransform(Vector3.Lerp(startPos, targetTransform.position, delta),
                                        Quaternion.Lerp(startRot, targetTransform.rotation, delta),
                                        Vector3.Lerp(startScale, targetTransform.scale, delta));
        }
        else
        {
            // store for computation of velocity
            currentPos = positioner.worldPosition;

            positioner.SetWorldTransform(Vector3.Lerp(startPos, targetTransform.position, delta),
                                        Quaternion.Lerp(startRot, targetTransform.rotation, delta));

            positioner.localScale = Vector3.Lerp(startScale, targetTransform.scale, delta);
        }

        // Note: current velocity is based from the current and previous positions
        vel = currentPos - previousPos;

        // store new position for next animation transition - recurring update
        previousPos = currentPos;


        // Adjust start rotation to reflect on computed velocity
        Vector3 existingRotation = startRot.eulerAngles;
        // Only X movement is used; for example vel.x 0.02, speed 100, deltaTime 0.016 gives an
        // angle of 0.032 degrees.
        float angle = vel.x * rotationSpeed * Time.deltaTime;

        // Apply the angle to the selected rotation axis
        if (rotationAxis == UnityEngine.Animations.Axis.X)
            existingRotation.x += angle;
        else if (rotationAxis == UnityEngine.Animations.Axis.Y)
            existingRotation.y += angle;
        else if (rotationAxis == UnityEngine.Animations.Axis.Z)
            existingRotation.z += angle;

        // set the new rotation from the computed rotation values
        this.startRot = Quaternion.Euler(existingRotation);
    }

    private void UpdateSpeedRotation()
    {
        //Get the angle to rotate based on the velocity for the rotation speed // angle w/ direction
        targetTransform.rotation = Quaternion.Euler(0, vel.magnitude * Time.deltaTime * rotationSpeed, 0);
    }
}
