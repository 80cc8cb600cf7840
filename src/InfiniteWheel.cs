/*
 * Drives a vertical number wheel. A half-turn of angles from 0 to PI is mapped by cosine onto the
 * content height, 1 at the top and 0 at the bottom, and each slice between boundaries angleStep
 * apart is drawn by one pooled wedge labelled with a data index. SetupWheel must run first: it
 * sizes the wedge pool, places the start value at the selection and computes drag limits. Dragging
 * shifts currentAngle, after which UpdateWheel rebuilds boundaries and then wedges. Releasing
 * starts a momentum coroutine that decays the speed and snaps the nearest wedge to the centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.Logging;
using UnityEngine.EventSystems;
using UnityEngine;
using AD = LANNOLIX.Logging.LoggingDomain;

public class InfiniteWheel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public delegate string LabelFromIndexDelegate(int index);

    public enum WheelStartPoint {
        LowIndex,
        HighIndex
    }

    /// <summary>
    /// Radians between adjacent slice boundaries; smaller steps give more, thinner wedges.
    /// </summary>
    [Range(0.1f, 3.14f)]
    [Header("Sizing/Motion Config")]
    [SerializeField] private float angleStep = 0.5f;
    [SerializeField] private float dragSensitivity = 1f;
    /// <summary>
    /// Per-frame multiplier on momentum speed. For example, speed 10 with 0.99 and
    /// maxSpeedBeforeSnap 1 is applied for 230 frames before snapping.
    /// </summary>
    [SerializeField] [Range(0.7f, 1f)] private float momentumFalloff = 0.99f;
    /// <summary>
    /// Momentum stops and snapping begins once the absolute speed is at or below this.
    /// </summary>
    [SerializeField] private float maxSpeedBeforeSnap;
    [SerializeField] private float snapDuration = 0.3f;
    [Tooltip("A number range with this many or more elements will loop infinitely.")]
    [SerializeField] private int loopThreshold = 4;

    [Header("Prefab & Hierarchy Info")]
    [SerializeField] private RectTransform contentParent;
    [SerializeField] private RectTransform unusedContentParent;
    [SerializeField] private InfiniteWheelWedge elementPrefab;
    [Tooltip("This region expands vertically to match the max height a wedge can get.")]
    [SerializeField] private RectTransform centerRegion;

    [Header("Debug")]
    [SerializeField] private bool setupOnStartAndSpacebarPress;
    [SerializeField] private int inspectorTest_Max;
    [SerializeField] private WheelStartPoint inspectorTest_StartPoint = WheelStartPoint.HighIndex;

    /// <summary>
    /// True only during the momentum phase; the snap that follows runs with it false.
    /// </summary>
    public bool IsMomentumActive { get; private set; }

    private WheelStartPoint startPoint;
    private int minVal;
    private int maxVal;
    /// <summary>
    /// Total scroll angle in radians, unbounded when looping; each full angleStep added lowers the
    /// first wedge's data index by one.
    /// </summary>
    private float currentAngle;

    /// <summary>
    /// Data index of the first wedge, equal to -floor(currentAngle / angleStep).
    /// </summary>
    private int currStartIndex;
    /// <summary>
    /// Boundary y percents from top to bottom; numActiveSlices entries are valid, and wedge i spans
    /// entries i+1 to i.
    /// </summary>
    private float[] slicePositions;
    private int numActiveSlices;

    /// <summary>
    /// Set only inside SetupWheel, so positioning there ignores the index bounds from a previous
    /// setup.
    /// </summary>
    private bool forceAllowLooping;
    /// <summary>
    /// Drag limits for currentAngle when not looping.
    /// </summary>
    private float minAngle;
    private float maxAngle;
    /// <summary>
    /// Unwrapped data indices that stay visible when not looping.
    /// </summary>
    private int minIndex;
    private int maxIndex;

    private List<InfiniteWheelWedge> activeWedges = new();
    private Stack<InfiniteWheelWedge> unusedWedges = new();

    private Coroutine momentumCoroutine;
    /// <summary>
    /// For example, angleStep 0.5 gives (int)6.28 + 3 = 9 slices; the wedge pool is held at this
    /// size.
    /// </summary>
    private int maxSlices => (int) (Mathf.PI / angleStep) + 3;
    private int maxElements => maxSlices;

    private bool AllowLooping => (forceAllowLooping || Mathf.Abs(maxVal - minVal) >= loopThreshold);

    /// <summary>
    /// Offset that GetNumStepsFromMinToStartSelection wraps into the range: -1 selects maxVal and 0
    /// selects minVal.
    /// </summary>
    private int centeredStartVal => startPoint == WheelStartPoint.HighIndex ? -1 : 0;

    /// <summary>
    /// Valid only after SetupWheel, since it reads the slicePositions filled by UpdateWheel.
    /// </summary>
    public InfiniteWheelWedge GetSelectedElement()
    {
        int selectedIndex = FindIndexForTopSliceOfSelection();
        return activeWedges[selectedIndex];
    }
    /// <summary>
    /// Values run from 0 to maxVal. Existing wedges are reused up to the pool size, missing ones
    /// are popped from the unused stack or instantiated, and extras are parked under
    /// unusedContentParent. The wheel is then snapped, turned to the start value and given its
    /// limits, which the final UpdateWheel applies.
    /// </summary>
    public void SetupWheel(int maxVal, WheelStartPoint startPoint, LabelFromIndexDelegate labelGetter) {
        currentAngle = 0;
        minVal = 0;
        this.maxVal = maxVal;
        this.startPoint = startPoint;

        // Reallocated only when angleStep has changed the pool size.
        if (slicePositions == null || slicePositions.Length != maxSlices) {
            slicePositions = new float[maxSlices];
        }

        float maxHeight = ComputeMaxElementHeight();
        int activeWedgeIndex = 0;

        int numToKeep = Mathf.Min(activeWedges.Count, maxElements);

        for (; activeWedgeIndex < numToKeep; activeWedgeIndex++) {
            activeWedges[activeWedgeIndex].SetupWedge(minVal, maxVal, maxHeight, labelGetter);
        }

        for (; activeWedgeIndex < maxElements; activeWedgeIndex++) {
            AddWedge(maxHeight, labelGetter);
        }

        while (activeWedges.Count > maxElements) {
            int lastIndex = activeWedges.Count - 1;
            InfiniteWheelWedge wedgeToSend = activeWedges[lastIndex];

            wedgeToSend.transform.SetParent(unusedContentParent);
            unusedWedges.Push(wedgeToSend);
            activeWedges.RemoveAt(lastIndex);
        }

        // Looping is forced while positioning so stale minIndex/maxIndex values cannot hide
        // wedges.
        forceAllowLooping = true;

        centerRegion.SetSizeDeltaY(ComputeMaxElementHeight());
        UpdateWheel();
        // The snap delta and the step count on the next line both read the boundaries from the
        // preceding UpdateWheel, so no update may run between them.
        currentAngle += FindAngleDeltaToNearestCenter();
        // Example with angleStep 0.5, maxVal 9 and HighIndex: the selection sits at wedge 3, the
        // snap moves the angle to about -0.174, and five steps bring it to about 2.326. There
        // currStartIndex is -4, and wedge 3 holds data index -1, which the modulo wrap below maps
        // to 9.
        currentAngle += angleStep * GetNumStepsFromMinToStartSelection();
        UpdateWheel();

        forceAllowLooping = false;
        
        InfiniteWheelWedge topSlice = GetSelectedElement();
        int topSliceWrappedIndex = topSlice.WrappedIndex;
        int topSliceIndexLooping = topSliceWrappedIndex - minVal;
        int topSliceIndexNotLooping = topSliceWrappedIndex - maxVal;

        // Raising the angle lowers the selected index, so maxAngle is where minVal reaches the
        // selection and minAngle is where maxVal does. If the selected WrappedIndex is 9 with
        // maxVal 9, minAngle equals the current angle and maxAngle is 9 steps (4.5 radians)
        // higher.
        maxAngle = currentAngle + topSliceIndexLooping * angleStep;
        minAngle = currentAngle + topSliceIndexNotLooping * angleStep;

        // Wraps the selected unwrapped index into minVal..maxVal and shifts both bounds by the
        // same amount. For example, realIndex -1 with range 10 wraps to 9, giving minIndex -10 and
        // maxIndex -1.
        int realIndex = topSlice.RealIndex;
        if (realIndex > maxVal || realIndex < minVal) {
            int range = maxVal + 1 - minVal;
            int underflowUnbrokenVal = realIndex % range;
            if (underflowUnbrokenVal < 0) {
                underflowUnbrokenVal += range;
            }

            underflowUnbrokenVal += minVal;

            int diff = minVal - underflowUnbrokenVal;
            minIndex = realIndex + diff;

            int diff2 = maxVal - underflowUnbrokenVal;
            maxIndex = realIndex + diff2;
        }
        else {
            maxIndex = maxVal;
            minIndex = minVal;
        }

        UpdateWheel();
    }

    public void OnDrag(PointerEventData eventData) {
        HandleDragDelta(eventData.delta.y);
    }

    public void OnBeginDrag(PointerEventData eventData) {
        // Stops any momentum run so the drag takes over immediately; the coroutine runs on
        // AnywhereCoroutine.Instance, so it is stopped there.
        IsMomentumActive = false;
        if (momentumCoroutine != null) {
            //stop momentum if it happens to be in effect
            AnywhereCoroutine.Instance.StopCoroutine(momentumCoroutine);
        }
        momentumCoroutine = null;
    }

    public void OnEndDrag(PointerEventData eventData) {
        // The last frame's delta.y becomes the starting speed.
        momentumCoroutine = AnywhereCoroutine.Instance.StartCoroutine(HandleWheelMomentum(eventData.delta.y));
    }

    /// <summary>
    /// Debug path only, using the inspector test values.
    /// </summary>
    private void Start() {
        if (setupOnStartAndSpacebarPress) {
            SetupWheel(inspectorTest_Max, inspectorTest_StartPoint, TestLabelGetter);
        }
    }

    private void UpdateWheel() {
        UpdateSliceAngles();
        UpdateWedgePositions();
    }

    /// <summary>
    /// Counts the angleSteps to add so the start value reaches the selection. For maxVal 9,
    /// HighIndex and selection wedge 3, centeredStartVal -1 wraps to 9, and the offset (0+3+1) - 9
    /// = -5 plus range 10 gives 5. A single-value range returns centeredStartVal unchanged.
    /// </summary>
    private int GetNumStepsFromMinToStartSelection() {
        if (maxVal == minVal) {
            return centeredStartVal;
        }

        //convert the preferred start selection to our min/max range
        int range = maxVal + 1 - minVal;
        int underflowUnbrokenVal = centeredStartVal % range;
        if (underflowUnbrokenVal < 0) {
            underflowUnbrokenVal += range;
        }

        underflowUnbrokenVal += minVal;

        int currentElementIndex = FindIndexForTopSliceOfSelection();

        int desiredOffset = (minVal + currentElementIndex + 1) - underflowUnbrokenVal;

        if (desiredOffset < 0) {
            desiredOffset += range;
        }

        return desiredOffset;
    }

    /// <summary>
    /// Rebuilds the boundaries from currentAngle. For example, angleStep 0.5 and angle 0 give 1,
    /// 0.939, 0.770, 0.535, 0.292, 0.099, 0.005 and a closing 0: 8 boundaries and 7 wedges. A
    /// non-zero start offset adds a leading 1 as the top edge.
    /// </summary>
    private void UpdateSliceAngles() {
        float currentStartPoint = DetermineSliceStartPointWithRange(currentAngle, out int startSlice);
        currStartIndex = startSlice;

        float max = Mathf.PI;
        int sliceIndex = 0;
        if (currentStartPoint > 0) {
            slicePositions[0] = 1;
            sliceIndex++;
        }

        for (float currAngle = currentStartPoint; currAngle <= max; currAngle += angleStep) {
            // Caps writes at the array size.
            if (sliceIndex >= maxSlices) {
                break;
            }
            slicePositions[sliceIndex] = GetYPercentFromAngle(currAngle);
            sliceIndex++;
        }

        // Appends the bottom edge at 0.
        if (slicePositions[sliceIndex - 1] < 1) {
            slicePositions[sliceIndex] = 0;
            sliceIndex++;
        }

        numActiveSlices = sliceIndex;
    }

    /// <summary>
    /// Gives wedge i the data index currStartIndex + i and its slice span. When not looping, wedges
    /// whose unwrapped index lies outside minIndex..maxIndex are deactivated and passed isActive
    /// false. Pool entries past the last slice are deactivated.
    /// </summary>
    private void UpdateWedgePositions() {
        int wedgeIndex = 0;
        int dataIndex = currStartIndex;
        //Set each wedge to be the right size for its slice and make sure the text matches
        for (; wedgeIndex < numActiveSlices - 1; wedgeIndex++) {
            activeWedges[wedgeIndex].SetIndex(dataIndex + wedgeIndex);

            bool isActive = true;
            if (!AllowLooping) {
                if (activeWedges[wedgeIndex].RealIndex < minIndex || activeWedges[wedgeIndex].RealIndex > maxIndex) {
                    isActive = false;
                    activeWedges[wedgeIndex].gameObject.SetActive(false);
                }
            }

            activeWedges[wedgeIndex].UpdateAnchors(slicePositions[wedgeIndex + 1], slicePositions[wedgeIndex], isActive);
        }

        for (; wedgeIndex < maxElements; wedgeIndex++) {
            activeWedges[wedgeIndex].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Prefers a pooled wedge, reparenting it under contentParent; every added wedge starts
    /// inactive.
    /// </summary>
    private void AddWedge(float maxHeight, LabelFromIndexDelegate labelGetter) {
        InfiniteWheelWedge newElement;
        if (unusedWedges.Count > 0) {
            newElement = unusedWedges.Pop();
            newElement.transform.SetParent(contentParent);
        }
        else {
            newElement = Instantiate(elementPrefab, contentParent);
        }

        newElement.SetupWedge(minVal, maxVal, maxHeight, labelGetter);
        activeWedges.Add(newElement);

        newElement.gameObject.SetActive(false);
    }

    /// <summary>
    /// Angle 0 maps to 1 (top), PI/2 to 0.5 and PI to 0.
    /// </summary>
    private float GetYPercentFromAngle(float currAngle) {
        //Remap so output is (0,1)
        return .5f + (Mathf.Cos(currAngle) / 2f);
    }

    /// <summary>
    /// For inputs in 0..1, the negated cosine makes this return PI minus the angle
    /// GetYPercentFromAngle maps to that percent. Negative inputs are first made positive.
    /// </summary>
    private float GetAngleFromYPercent(float linearPercent) {
        linearPercent = Mathf.Abs(linearPercent);
        //We want to have Y map to a sine wave rather than a linear function.
        //Generally, we encounter the following linear functions (Y):
        //    [negative]             positive
        //1........0........-1.........0.........1
        //This is only directly usable for Mathf function Acos, which returns on [0,PI]
        float cosVal = -(2f * linearPercent - 1f);

        //Cosine has a domain of [-1,1]. Let's make sure we're fitting within that.
        if (cosVal < -1f || cosVal > 1f) {
            //Values outside [-1,1] should be wrapped to the range, and they should copy the [-1,1] behavior by maintaining similar sign.
            cosVal %= 1f;
            if (cosVal < 0) {
                cosVal++;
            }
        }

        return Mathf.Acos(cosVal);
    }

    /// <summary>
    /// A positive delta lowers the angle and so raises the first data index; the angle is clamped
    /// only when looping is off.
    /// </summary>
    private void HandleDragDelta(float dragDelta) {
        currentAngle -= dragDelta * dragSensitivity;

        if (!AllowLooping) {
            if (currentAngle < minAngle) {
                currentAngle = minAngle;
            }
            else if (currentAngle > maxAngle) {
                currentAngle = maxAngle;
            }
        }

        UpdateWheel();
    }

    /// <summary>
    /// For example, angleStep 0.5 and angle -0.174 give a start of 0.326 and rangeStart 1.
    /// </summary>
    private float DetermineSliceStartPointWithRange(float startAngle, out int rangeStart) {
        float startPoint = DetermineSliceStartPoint(startAngle);
        rangeStart = -Mathf.FloorToInt(startAngle / angleStep);
        return startPoint;
    }

    private float DetermineSliceStartPoint(float startAngle) {
        // C# % keeps the sign of the dividend, so negative angles are shifted up into
        // 0..angleStep.
        float yVal = startAngle % angleStep;
        if (yVal < 0) {
            yVal += angleStep;
        }

        return yVal;
    }

    /// <summary>
    /// Applies the decaying speed once per frame as a drag, then eases to the nearest centre, then
    /// runs a shorter second ease.
    /// </summary>
    private IEnumerator HandleWheelMomentum(float speed) {
        IsMomentumActive = true;
        while (Mathf.Abs(speed) > maxSpeedBeforeSnap) {
            HandleDragDelta(speed);
            speed *= momentumFalloff;
            yield return null;
        }

        // The first snap eases to the nearest centre over snapDuration using Time.smoothDeltaTime.
        float start = currentAngle;
        float nearestCenterAngle = start + FindAngleDeltaToNearestCenter();
        float t = 0;

        IsMomentumActive = false;
        while (t < snapDuration) {
            currentAngle = Mathf.Lerp(start, nearestCenterAngle, t / snapDuration);
            UpdateWheel();

            yield return null;

            t += Time.smoothDeltaTime;
        }

        currentAngle = nearestCenterAngle;

        // The second ease, a quarter as long, recomputes the delta from the boundaries of the last
        // UpdateWheel.
        float finalAdjustmentDuration = snapDuration / 4f;

        start = currentAngle;
        nearestCenterAngle = start + FindAngleDeltaToNearestCenter();
        t = 0;

        while (t < finalAdjustmentDuration) {
            currentAngle = Mathf.Lerp(start, nearestCenterAngle, t / finalAdjustmentDuration);
            UpdateWheel();

            yield return null;

            t += Time.smoothDeltaTime;
        }

        UpdateWheel();
        // Cleared so a later OnBeginDrag does not try to stop a finished coroutine.
        momentumCoroutine = null;
    }

    /// <summary>
    /// The tallest wedge is the one centred at PI/2, where cosine changes fastest. Its height is
    /// sin(angleStep/2) of the content height, about 0.247 for angleStep 0.5.
    /// </summary>
    private float ComputeMaxElementHeight() {
        float center = Mathf.PI / 2f;
        float halfAngleStep = angleStep / 2f;
        return Mathf.Abs(GetYPercentFromAngle(center + halfAngleStep) -
                         GetYPercentFromAngle(center - halfAngleStep)) * contentParent.rect.height;
    }

    /// <summary>
    /// Determines how to lerp to the nearest "snap" to the center point.
    /// </summary>
    /// <returns>The delta between the current angle and the angle to center snap to.</returns>
    private float FindAngleDeltaToNearestCenter() {
        // Example: a selection wedge between 0.535 and 0.292 has a y centre of 0.4135, which maps
        // back to about 1.397, so the delta is about -0.174. Adding it moves that centre up to the
        // 0.5 line.
        float middleElementCenter = FindCenterOfMiddleElement();
        return GetAngleFromYPercent(middleElementCenter) - (Mathf.PI / 2);
    }

    /// <summary>
    /// Finds the Y percent at which the middle-most element has its center.
    /// </summary>
    /// <returns>Y percent (0-1) for the middle element's center.</returns>
    private float FindCenterOfMiddleElement() {
        int indexForSelection = FindIndexForTopSliceOfSelection();

        float yMin = slicePositions[indexForSelection + 1];
        float yMax = slicePositions[indexForSelection];

        return (yMin + yMax) / 2f;
    }

    private int FindIndexForTopSliceOfSelection() {
        // Starts one below the middle boundary index (3 for 8 boundaries) and moves at most one
        // step toward the wedge whose span contains 0.5.
        int selectedIndex = (numActiveSlices / 2) - 1;
        if (slicePositions[selectedIndex] < .5f) {
            selectedIndex--;
        }
        else if (slicePositions[selectedIndex + 1] > .5f) {
            selectedIndex++;
        }

        return selectedIndex;
    }
    
    /// <summary>
    /// Labels are the raw index, used only by the debug path in Start.
    /// </summary>
    private string TestLabelGetter(int index) {
        return index.ToString();
    }
}
