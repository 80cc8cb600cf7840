using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Utils.RotationTransform;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Abstract base for a <see cref="LayoutGroup"/> that lays elements out func. over a <b>CurvedPath</b>
/// A <b>CurvedPath</b> can mean over any parametric bounds  
/// 
/// <see cref="RadialLayoutGroup{T}"/>, is a good example of one such radial layout group. It stores an
/// animation curve for getting the X position, and a corresponding Y position curve
/// 
/// A Bezier layout group might make more sense to handle complex 3D arcs. In such a case you 
/// would need to have three bezier points to control the xyz and probably a scalar value
/// to control the rate it moves
/// 
/// This <see cref="MonoBehaviour"/> relies on an initial call to spawn elements
/// </summary>
public abstract class CurvedPathLayoutGroup<T> : MonoBehaviour
    where T : MonoBehaviour
{
    /// <summary>
    /// Starting index for first element
    /// </summary>
    [SerializeField]
    private int startIndex;

    /// <summary>
    /// Parent to set spawned element positions as
    /// </summary>
    [SerializeField]
    private Transform elementParent;

    /// <summary>
    /// Prefab to use for data element type
    /// </summary>
    [SerializeField]
    private T elementPrefab;

    /// <summary>
    /// Whether or not mouse wheel scrolling is allowed.
    /// </summary>
    [SerializeField]
    private bool allowMouseWheelScroll = true;

    /// <summary>
    /// Configurable # of elements to spawn w/ element prefab size in mind, I.E we will start repositioning
    /// these AFTER exiting the viewable area
    /// </summary>
    [SerializeField]
    private int numElementsToSpawn = 6;

    /// <summary>
    /// Period of the animation curve, so that it can be scalable
    /// </summary>
    private float visibleSpan = 100;

    /// <summary>
    /// Sensitivity for drag multiplier, e.g. how many positional units to advance for specific input
    /// </summary>
    [FormerlySerializedAs("sensitivityFactor")]
    [SerializeField]
    private float dragSensitivityFactor = 1f;

    /// <summary>
    /// Sensitivity for drag multiplier, e.g. how many positional units to advance for specific input
    /// </summary>
    [SerializeField]
    private float scrollWheelSensitivityFactor = 1f;

    /// <summary>
    /// On momentum based drag, speed multiplier to use for every animation frame, such that the
    /// magnitude of the applied force is decreased over demand
    /// </summary>
    [Range(0.6f, 1f)]
    [SerializeField]
    private float momentumFalloff = 0.99f;

    /// <summary>
    /// Max speed for any given *unit* of dragging
    /// </summary>
    [SerializeField]
    private float maxSpeed = 3f;

    /// <summary>
    /// List of active sorting elements spawned at runtime
    /// </summary>
    private List<T> spawnedElements = new List<T>();

    /// <summary>
    /// The current position of the group
    /// </summary>
    private float currPos;

    /// <summary>
    /// Ending Index for element, for spawning, this can wrap around 
    /// </summary>
    private int endIndex;

    /// <summary>
    /// # of data elements over which we are iterating
    /// </summary>
    private int numDataElements;

    /// <summary>
    /// Coroutine for momentum based dragging, referenced to cancel de-acceleration if regrabbed
    /// </summary>
    private Coroutine momentumAnim;

    /// <summary>
    /// Convenience void for getting evaluated position w/ potential for scaled time
    /// </summary>
    /// <param name="pctProgress">Value between 0-1 representing the percentage progression along the Y axis.</param>
    /// <returns></returns>
    protected abstract Vector3 GetEvaluatedPosition(float pctProgress);

    /// <summary>
    /// Sets up an element with the appropriate initial values
    /// I.E for setting images appropriately
    /// </summary>
    public abstract void SetupElement(T element, int dataIndex);

    /// <summary>
    /// Number of *units* in which to space the elements, allows us to make curve evaluation more 'readable' for 
    /// designers
    /// </summary>
    private float elementSpacing { get { return (visibleSpan / numElementsToSpawn); } }

    /// <summary>
    /// Scroll wheel input bypasses the drag path but still goes through ScrollChanged, so
    /// dragSensitivityFactor is applied on top of scrollWheelSensitivityFactor.
    /// </summary>
    private void Update()
    {
        if (allowMouseWheelScroll && Mathf.Abs(Input.mouseScrollDelta.y) > 0)
        {
            ScrollChanged(Input.mouseScrollDelta.y * scrollWheelSensitivityFactor);
        }
    }

    /// <summary>
    /// Spawn elements with appropriate size and update ending index appropriately so we don't try to spawn
    /// the same element twice
    /// </summary>
    /// <param name="numDataEntries"></param>
    public void SpawnElements(int numDataEntries)
    {
        this.numDataElements = numDataEntries;

        // numDataEntries must be non-zero, because BoundIndex takes the value modulo it.
        int currIndex = BoundIndex(startIndex, numDataEntries);

        // Start at 0 so that spacing never exceeds visible area
        // Don't try to iterate over data entry count, as we could have more data entries than our range
        for (float i = 0; i < visibleSpan; i += elementSpacing)
        {
            T newElement = Instantiate(elementPrefab, elementParent);
            spawnedElements.Add(newElement);

            // Set position
            PositionElement(newElement.transform, i);

            // Setup user visible data
            SetupElement(newElement, currIndex);

            // Iterate sorting index
            currIndex = BoundIndex(currIndex + 1, numDataEntries);
        }

        // endIndex is the data index just past the last spawned element, and it wraps.
        endIndex = currIndex;
    }

    /// <summary>
    /// Destroys spawned elements
    /// </summary>
    public void DeleteElements()
    {
        for (int i = 0; i < spawnedElements.Count; i++)
        {
            Destroy(spawnedElements[i].gameObject);
        }

        spawnedElements.Clear();
    }

    /// <summary>
    /// On drag start, disable momentum animation
    /// </summary>
    public void DragStarted()
    {
        if (momentumAnim != null)
        {
            StopCoroutine(momentumAnim);
        }
    }

    /// <summary>
    /// When drag is updated , update positions of all elements accordingly
    /// </summary>
    /// <param name="delta"></param>
    public void ScrollChanged(float delta)
    {
        float scrollMagnitude = delta * dragSensitivityFactor;

        // Clamped to maxSpeed after sensitivity is applied; for example, a delta of 5 with factor
        // 1 and maxSpeed 3 moves by 3.
        if (Mathf.Abs(scrollMagnitude) > maxSpeed)
        {
            scrollMagnitude = scrollMagnitude < 0 ? -maxSpeed : maxSpeed;
        }

        // Perform update
        currPos += scrollMagnitude;


        // Check for need to update spawned elements

        // Need to move starting index past center
        if (currPos >= elementSpacing)
        {
            // Since the movement per call is clamped, at most one element's worth of wrap happens
            // per call as long as maxSpeed is below elementSpacing.
            currPos -= elementSpacing;

            // Reset starting/ending index to wrap actual elements around view area
            startIndex = BoundIndex(startIndex - 1, numDataElements);
            endIndex = BoundIndex(endIndex - 1, numDataElements);

            // Reassign sorting entry. We don't need to update position if this is the last element
            ReassignAndPositionElements();
        }
        // Need to move starting index past center
        else if (currPos <= 0)
        {
            // Reaching exactly 0 also counts as a wrap, so currPos stays inside the range (0,
            // elementSpacing).
            currPos += elementSpacing;

            // Reset starting/ending index to wrap actual elements around view area
            startIndex = BoundIndex(startIndex + 1, numDataElements);
            endIndex = BoundIndex(endIndex + 1, numDataElements);

            // Reassign sorting entry. We don't need to update position if this is the last element
            ReassignAndPositionElements();
        }
        else
        {
            UpdateElementPositions();
        }
    }

    /// <summary>
    /// On drag end, begin momentum animation. This will implement inertia, in which there will
    /// be a very brief period of continued scrolling
    /// </summary>
    public void DragEnded(float delta)
    {
        // A new drag end starts another coroutine without stopping the one already running;
        // DragStarted is what cancels it.
        momentumAnim = StartCoroutine(MomentumAnim(delta));
    }

    /// <summary>
    /// Implements accelerating drag mechanic. the Magnitude scales with each step taken until minimum relative delta is reached
    /// </summary>
    /// <param name="speed">Speed, equivalent to the delta value stored in the <see cref="ScrollChanged(float)"/> func signature</param>
    /// <returns></returns>
    private IEnumerator MomentumAnim(float speed)
    {
        while (Mathf.Abs(speed) > 0.01f)
        {
            ScrollChanged(speed);
            // With a falloff of 0.99 the speed decays geometrically; starting at 3, it takes about
            // 570 frames to fall below 0.01.
            speed *= momentumFalloff;

            yield return null;
        }

        // Cleared so that DragStarted does not try to stop a coroutine that has already finished.
        momentumAnim = null;
    }

    /// <summary>
    /// Re-evaluates position of all children from index 0 assigning them their appropriate elements
    /// AND positions
    /// </summary>
    private void ReassignAndPositionElements()
    {
        int currIndex = startIndex;

        for (int i = 0; i < spawnedElements.Count; i++)
        {
            SetupElement(spawnedElements[i], BoundIndex(currIndex, numDataElements));

            // Element i sits at currPos plus i times the spacing, so the first element moves
            // within the first gap.
            float posFor = currPos + i * elementSpacing;
            PositionElement(spawnedElements[i].transform, posFor);

            // Update assigned sibling index
            currIndex = BoundIndex(currIndex + 1, numDataElements);
        }
    }

    /// <summary>
    /// Updates positions of spawned elements ONLY based on current offset
    /// </summary>
    private void UpdateElementPositions()
    {
        for (int i = 0; i < spawnedElements.Count; i++)
        {
            float posFor = currPos + i * elementSpacing;
            PositionElement(spawnedElements[i].transform, posFor);
        }
    }

    /// <summary>
    /// Bounds the index appropriately
    /// </summary>
    /// <param name="index"></param>
    /// <param name="numEntries">Outer # of elements to iterate over</param>
    /// <returns></returns>
    private int BoundIndex(int index, int numEntries)
    {
        // C# % keeps the sign of the dividend, so negative results are shifted up; for example, -1
        // with 6 entries gives 5.
        index %= numEntries;
        if (index < 0) index += numEntries;
        return index;
    }

    /// <summary>
    /// Sets position of input transform according to the <b>progress</b> value
    /// </summary>
    /// <param name="elementTfm"></param>
    /// <param name="progress"></param>
    private void PositionElement(Transform elementTfm, float progress)
    {
        // Progress is normalised against visibleSpan, so a progress of 50 evaluates the curves at
        // 0.5.
        float posProgress = progress / visibleSpan;

        ((RectTransform)elementTfm).anchoredPosition = GetEvaluatedPosition(posProgress);
    }
}
