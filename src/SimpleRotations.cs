/*
 * Spins an object continuously about a chosen axis at Rotation degrees per second, in world or
 * local space, starting from a random angle. Start captures the base rotation, a random initial
 * angle and a random axis. Update advances the angle by frame time and reapplies it on top of the
 * captured base each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleRotations : MonoBehaviour
{
  public float       Rotation = 90f;
  public rotationaxis RotationAxis = rotationaxis.YAxis;
  /// <summary>
  /// Accumulated angle in degrees, starting at a random value between 0 and 360.
  /// </summary>
  private float       CurrentRotation;
  private Quaternion  startRotation;
  /// <summary>
  /// Used as the axis only in Random mode; it is a point inside the unit sphere, so its length
  /// varies.
  /// </summary>
  private Vector3     randomVector;
  /// <summary>
  /// Selects whether the base rotation is captured from, and each update written to, localRotation
  /// or rotation.
  /// </summary>
  public bool         local;
  public bool         realtimeTimer;
  // Use this for initialization
  void Start()
  {
    if(!transform)
        return;
    if(local)
    {
      startRotation = transform.localRotation;
    }
    else
    {
      startRotation = transform.rotation;
    }
    CurrentRotation = Random.Range(0f, 360f);
    randomVector    = Random.insideUnitSphere;
  }

  // Update is called once per frame
  void Update()
  {
    if(!transform)
        return;
    float delta = Time.deltaTime;
    // Example: a Rotation of 90 at a deltaTime of 0.02 adds 1.8 degrees this frame. Time.deltaTime
    // is scaled time, so the spin follows Time.timeScale.
    CurrentRotation += Rotation * delta;
    if(!local)
    {
      if(RotationAxis == rotationaxis.YAxis)
      {
        // The spin is multiplied in before the base rotation, so it turns about the fixed axis of
        // the chosen space rather than about the object's own axis.
        transform.rotation = Quaternion.AngleAxis(CurrentRotation, Vector3.up) * startRotation;
      }
      else if(RotationAxis == rotationaxis.XAxis)
      {
        // As the branches are written, XAxis spins about Vector3.forward and ZAxis about
        // Vector3.left.
        transform.rotation = Quaternion.AngleAxis(CurrentRotation, Vector3.forward) * startRotation;
      }
      else if(RotationAxis == rotationaxis.ZAxis)
      {
        transform.rotation = Quaternion.AngleAxis(CurrentRotation, Vector3.left) * startRotation;
      }
      else if(RotationAxis == rotationaxis.Random)
      {
        transform.rotation = Quaternion.AngleAxis(CurrentRotation, randomVector) * startRotation;
      }
    }
    else
    {
      if(RotationAxis == rotationaxis.YAxis)
      {
        transform.localRotation = Quaternion.AngleAxis(CurrentRotation, Vector3.up) * startRotation;
      }
      else if(RotationAxis == rotationaxis.XAxis)
      {
        transform.localRotation = Quaternion.AngleAxis(CurrentRotation, Vector3.forward) * startRotation;
      }
      else if(RotationAxis == rotationaxis.ZAxis)
      {
        transform.localRotation = Quaternion.AngleAxis(CurrentRotation, Vector3.left) * startRotation;
      }
      else if(RotationAxis == rotationaxis.Random)
      {
        transform.localRotation = Quaternion.AngleAxis(CurrentRotation, randomVector) * startRotation;
      }
    }
  }

  /// <summary>
  /// The values are explicit, so serialized settings keep their meaning if the entries are
  /// reordered.
  /// </summary>
  public enum rotationaxis
  {
    XAxis = 0,
    YAxis = 1,
    ZAxis = 2,
    Random = 3,
  }
}
