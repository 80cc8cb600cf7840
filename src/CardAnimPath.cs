/*
 * Moves a card along a PathMagic path. Each Play instantiates a copy of a template path and points
 * it at the card. It rewrites the copy's first waypoint from the card's current pose and its last
 * waypoint from a position chosen by endPositionMode, then plays the copy. A PathScaleHelper on
 * the copy, if present, is set up from endScaleMode unless that mode is NODE_UNCHANGED. When the
 * path reports its last waypoint, the card's layer and end scale are applied, the copy is
 * destroyed and the animation completes; Stop destroys a copy that is still running. Waypoint
 * edits go only to the copy, so the template keeps its editor values.
 */
using System;
using System.Linq;
using Jacovone;
using UnityEngine;

[Serializable]
public class CardAnimPath : CardTransformAnimation
{
    /// <summary>
    /// Live copy of pathTemplate made by Play; null when no path is running, which is how Stop
    /// tells whether there is anything to destroy.
    /// </summary>
    Jacovone.PathMagic currentPath = null;

	/// <summary>
	/// Path set up in the editor; Play copies it instead of playing it, and a null template makes
	/// Play complete at once.
	/// </summary>
	[SerializeField]
	PathMagic pathTemplate = null;

	/// <summary>
	/// When true, waypoint 0 is moved to the card's world position at Play time, so the path starts
	/// where the card is.
	/// </summary>
	public bool maintainCardInitialPosition = true;
	/// <summary>
	/// When true, waypoint 0 also takes the card's world rotation, stored as path-local Euler
	/// angles.
	/// </summary>
	public bool maintainCardInitialRotation = false;

    /// <summary>
    /// Read only by MOVER_OFFSET and ANCHOR_OFFSET: lets a mover implementing
    /// IEndpointPositionOffsetProvider add a per-card value to the end point.
    /// </summary>
    public bool adjustEndpointWithOffsetProvidedByMover = false;
    public WaypointChangeMode endPositionMode = WaypointChangeMode.MOVER_OFFSET;
    public Transform optionalEndpointPosAnchor = null;
    public Vector3 optionalEndpointPosOffset = Vector3.zero;
    /// <summary>
    /// Chooses how the provider's value is read: true transforms it as a point in the mover's or
    /// anchor's local space, false uses it as a world value.
    /// </summary>
    public bool providedPositionIsLocalSpace = true;


	/// <summary>
	/// Looked up on the path copy at each Play; null when the copy has no such component.
	/// </summary>
	private PathScaleHelper scaleHelper;

    /// <summary>
    /// Scale counterpart of endPositionMode, fed by optionalEndpointScaleAnchor and
    /// optionalEndpointScaleOffset.
    /// </summary>
    public WaypointChangeMode endScaleMode = WaypointChangeMode.MOVER_OFFSET;
    public Transform optionalEndpointScaleAnchor = null;
    public Vector3 optionalEndpointScaleOffset = Vector3.zero;
    



	public CardAnimPath() : base()
	{
		pathTemplate = null;
	}

	/// <summary>
	/// Copies settings only, not currentPath or scaleHelper, so the copy starts idle; the template
	/// and anchors are shared references.
	/// </summary>
	public CardAnimPath(CardAnimPath copy) : base(copy)
	{
        pathTemplate = copy.pathTemplate;
        maintainCardInitialPosition = copy.maintainCardInitialPosition;
        maintainCardInitialRotation = copy.maintainCardInitialRotation;

        adjustEndpointWithOffsetProvidedByMover = copy.adjustEndpointWithOffsetProvidedByMover;
        endPositionMode = copy.endPositionMode;
        optionalEndpointPosAnchor = copy.optionalEndpointPosAnchor;
        optionalEndpointScaleAnchor = copy.optionalEndpointScaleAnchor;

        endScaleMode = copy.endScaleMode;
        optionalEndpointPosOffset = copy.optionalEndpointPosOffset;
        optionalEndpointScaleOffset = copy.optionalEndpointScaleOffset;
        providedPositionIsLocalSpace = copy.providedPositionIsLocalSpace;
    }

	public CardAnimPath(Jacovone.PathMagic pathTemplate)
	{
		this.pathTemplate = pathTemplate;
	}

	public override void Play(CardPositioner positioner)
	{
		base.Play(positioner);

		if(pathTemplate == null)
		{
			this.Complete();
			return;
		}

		positioner.SetParent(null, true);

		// Instantiating under the template's parent gives the copy the same parent frame, which
		// ModifyWaypoint relies on when converting world values into path space.
		currentPath = UnityEngine.Object.Instantiate<PathMagic>(pathTemplate, pathTemplate.transform.parent);
		currentPath.Target = positioner.card.transform;
		// Clears runtime listeners on the copy so OnWaypointChanged is the one handler added for
		// this Play.
		currentPath.WaypointChanged.RemoveAllListeners();
		currentPath.WaypointChanged.AddListener(OnWaypointChanged);

		//retrieve the scale helper, if any exists
		this.scaleHelper = currentPath.GetComponent<PathScaleHelper>();
		if(scaleHelper != null)
		{
			// NODE_UNCHANGED leaves scale alone, so the helper is switched off rather than given a
			// target.
			if (this.endScaleMode == WaypointChangeMode.NODE_UNCHANGED)
			{
				scaleHelper.enabled = false;
			}
			else
			{
				scaleHelper.enabled = true;
				scaleHelper.Setup(positioner.lossyScale, GetEndScaleForWaypointMode(positioner, this.endScaleMode));
			}
		}
		else if(this.endScaleMode != WaypointChangeMode.NODE_UNCHANGED)
		{
			// Scale modes other than NODE_UNCHANGED need a PathScaleHelper; without one the path
			// still plays but scale is not animated.
			Debug.LogError("You need to add the Path Scale Helper component to this path in order to set scale over time", currentPath);
		}

        //Modify the start and end 
        if (maintainCardInitialPosition)
        {
            // ModifyWaypoint converts this world position into the copy's local space before
            // storing it.
            ModifyWaypoint(currentPath, 0, positioner.transform.position);
        }

        if (maintainCardInitialRotation)
        {
            ModifyWaypointRotation(currentPath, 0, positioner.transform.rotation);
        }

        if(this.endPositionMode != WaypointChangeMode.NODE_UNCHANGED)
        {
            // The last waypoint is replaced by the mode's end position; NODE_UNCHANGED keeps the end
            // point drawn in the editor.
            ModifyWaypoint(currentPath, currentPath.waypoints.Length - 1, GetEndPositionForWaypointMode(positioner, this.endPositionMode));
        }

        // Rewind runs after every waypoint edit and before Play.
        currentPath.Rewind();
		currentPath.Play();
	}

    /// <summary>
    /// Returns the world scale the card should reach; NODE_UNCHANGED and unknown modes give
    /// Vector3.one.
    /// </summary>
    private Vector3 GetEndScaleForWaypointMode(CardPositioner cardPos, WaypointChangeMode mode)
    {
        switch (mode)
        {
            case WaypointChangeMode.MOVER_OFFSET:
                // MOVER_OFFSET adds the offset to the mover's world scale: (1,1,1) plus
                // (0.2,0.2,0) gives (1.2,1.2,1).
                return dataProvidingMover.transform.lossyScale + optionalEndpointScaleOffset;
            case WaypointChangeMode.ANCHOR_OFFSET:
                // ANCHOR_OFFSET needs optionalEndpointScaleAnchor to be set.
                return optionalEndpointScaleAnchor.lossyScale + optionalEndpointScaleOffset;
            case WaypointChangeMode.FIXED_OVERRIDE:
                // FIXED_OVERRIDE uses the offset itself as the end world scale.
                return optionalEndpointScaleOffset;
            // Component-wise product: a provider scale of (2,2,2) with offset (0.5,1,1) gives
            // (1,2,2); without a provider the mover's world scale is multiplied instead. With the
            // default zero offset the result is zero.
            case WaypointChangeMode.MOVER_OFFSET_MULTIPLIER:
                Vector3 result;
                IEndpointScaleOffsetProvider scaleProvider = dataProvidingMover as IEndpointScaleOffsetProvider;
                if (scaleProvider != null)
                {
                    result = scaleProvider.GetCardScaleOffset(cardPos);
                }
                else
                {
                    result = dataProvidingMover.transform.lossyScale;
                }
                
                result.Scale(optionalEndpointScaleOffset);
                return result;
            case WaypointChangeMode.NODE_UNCHANGED:
            default:
                return Vector3.one;
        }
    }

    /// <summary>
    /// Returns the world position for the last waypoint; NODE_UNCHANGED and unknown modes give
    /// Vector3.zero.
    /// </summary>
    private Vector3 GetEndPositionForWaypointMode(CardPositioner cardPos, WaypointChangeMode mode)
    {
        switch (mode)
        {
            // The mover's world position plus the offset is the fallback when no provider supplies
            // the base point.
            case WaypointChangeMode.MOVER_OFFSET:
                Vector3 offsetResult = optionalEndpointPosOffset;
                if (adjustEndpointWithOffsetProvidedByMover)
                {
                    IEndpointPositionOffsetProvider iProvider;
                    if ((iProvider = dataProvidingMover as IEndpointPositionOffsetProvider) != null)
                    {
                        // In world mode the provider value is the end point itself plus the
                        // offset, not added to the mover's position.
                        if (!providedPositionIsLocalSpace)
                        {
                            return iProvider.GetCardPositionOffset(cardPos) + (optionalEndpointPosOffset);
                        }
                        else
                        {
                            // Local mode: a provider value of (0,0,1) for an unrotated, unscaled
                            // mover at (2,0,0) becomes (2,0,1) before the offset is added.
                            return dataProvidingMover.transform.TransformPoint(iProvider.GetCardPositionOffset(cardPos)) + (optionalEndpointPosOffset);
                        }
                    }
                }
                return dataProvidingMover.transform.position + offsetResult;
            case WaypointChangeMode.ANCHOR_OFFSET:
                // Unlike MOVER_OFFSET, a world-mode provider value here is added to the anchor's
                // position; both provider branches need the anchor to be set.
                if (adjustEndpointWithOffsetProvidedByMover)
                {
                    IEndpointPositionOffsetProvider iProvider;
                    if ((iProvider = dataProvidingMover as IEndpointPositionOffsetProvider) != null)
                    {
                        if (!providedPositionIsLocalSpace)
                        {
                            return optionalEndpointPosAnchor.transform.position + iProvider.GetCardPositionOffset(cardPos) + (optionalEndpointPosOffset);
                        }
                        else
                        {
                            return optionalEndpointPosAnchor.transform.TransformPoint(iProvider.GetCardPositionOffset(cardPos)) + (optionalEndpointPosOffset);
                        }
                    }
                }
                // Unity's bool test on the Transform: without an anchor the offset alone is the
                // end point.
                if (optionalEndpointPosAnchor)
                {
                    return optionalEndpointPosAnchor.position + optionalEndpointPosOffset;
                }
                return optionalEndpointPosOffset;
            case WaypointChangeMode.FIXED_OVERRIDE:
                return optionalEndpointPosOffset;
            // Same product rule as the scale version, with positions; the default zero offset
            // gives the world origin.
            case WaypointChangeMode.MOVER_OFFSET_MULTIPLIER:
                IEndpointPositionOffsetProvider positionProvider;
                Vector3 result;
                if ((positionProvider = dataProvidingMover as IEndpointPositionOffsetProvider) != null)
                {
                    result = positionProvider.GetCardPositionOffset(cardPos);
                }
                else
                {
                    result = dataProvidingMover.transform.position;
                }
                result.Scale(optionalEndpointPosOffset);
                return result;
            case WaypointChangeMode.NODE_UNCHANGED:
            default:
                return Vector3.zero;
        }

    }

	public override void Stop()
	{
		base.Stop();

		if (currentPath != null)
		{
			DestroyPath();
		}
	}

	private void OnWaypointChanged(int i)
	{
		// Any index at or past the last waypoint counts as the end of the path.
		if(i >= currentPath.Waypoints.Length - 1) //end of path reached
		{
			// A negative endingLayer leaves the card's layers as they are.
			if(endingLayer >= 0)
			{
                (currentPath.Target).gameObject.SetLayerRecursively(endingLayer);
			}

			if(scaleHelper)
			{
				scaleHelper.SetEndScale();
			}
			// The copy is destroyed before Complete, so currentPath is already null by the time
			// Complete runs.
			DestroyPath();
			this.Complete();
		}
	}

    private void DestroyPath()
    {
        currentPath.target = null; //prevent the path from destroying the card/component on OnDestroy

        GameObject.Destroy(currentPath.gameObject);
        // Clearing the reference makes a later Stop skip destruction.
        currentPath = null;
    }

    /// <summary>
    /// Also converts from world space to path space
    /// </summary>
    private void ModifyWaypoint(PathMagic path, int waypointI, Vector3 newWorldPos)
    {
        // Play passes index 0 for the start and waypoints.Length - 1 for the end.
        currentPath.waypoints[waypointI].Position = currentPath.transform.InverseTransformPoint(newWorldPos);
    }

    /// <summary>
    /// Also converts from world space to path space
    /// </summary>
    private void ModifyWaypointRotation(PathMagic path, int waypointI, Quaternion newWorldRot)
    {
        // Stored as Euler angles relative to the copy's rotation.
        currentPath.waypoints[waypointI].Rotation = currentPath.transform.InverseTransformRotation(newWorldRot).eulerAngles;
    }
}
