/*
 * Shows one labelled slot of a wheel whose index wraps inside a fixed range. SetupWedge must run
 * first, since it stores the height that counts as full size, the range and the label callback.
 * UpdateAnchors places the wedge in a vertical anchor band, then rescales and recolours it by its
 * share of that full height. SetIndex stores an unbounded index and shows the label for its
 * wrapped value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InfiniteWheelWedge : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI displayText;
    [SerializeField] private Image bg;
    [SerializeField] private Gradient bgColorCurve;
    [SerializeField] private Gradient textColorCurve;
    /// <summary>
    /// Starts at int.MinValue so that the first SetIndex with any other value differs and sets the
    /// label.
    /// </summary>
    public int RealIndex { get; private set; } = int.MinValue;
    private RectTransform MyRect => (RectTransform)transform;
    /// <summary>
    /// Reused on every height change; only y is written, so x and z stay at 1.
    /// </summary>
    private Vector3 runningScale = new(1,1,1);
    private float maxHeight;

    private InfiniteWheel.LabelFromIndexDelegate labelGetter;
    public int WrappedIndex{
        get{
            // Equal bounds mean a single-value range, and that one value is always returned.
            if(this.rangeMin == this.rangeMax){
                return this.rangeMin;
            } else {
                // rangeMax is exclusive because SetIndexRange adds one. With min 0 and max 9 the
                // size is 10, so RealIndex -3 gives -3 % 10 = -3, which shifts to 7 and returns 7.
                int size = this.rangeMax - this.rangeMin;
                int relativeIdx = this.RealIndex % size;
                if(relativeIdx < 0){ // handle negatives properly
                    relativeIdx = relativeIdx + size;
                }
                return this.rangeMin + relativeIdx; // get a wrapped output within the range
            }
        }
    }


    private int rangeMin;
    private int rangeMax;
    public void SetupWedge(int min, int max, float maxHeight, InfiniteWheel.LabelFromIndexDelegate labelGetter) {
        this.SetMaxHeight(maxHeight);
        this.SetIndexRange(min, max);
        this.labelGetter = labelGetter;
    }

    private void SetMaxHeight(float maxHeight) {
        this.maxHeight = maxHeight;
    }

    /// <summary>
    /// Reversed bounds are swapped, and rangeMax is stored one past the larger value: (9, 2) gives
    /// rangeMin 2 and rangeMax 10. Equal bounds store that value in both.
    /// </summary>
    private void SetIndexRange(int min, int max) {
        if( min > max ){
            this.rangeMax = min + 1;
            this.rangeMin = max;
        } else if(max > min){
            this.rangeMin = min;
            this.rangeMax = max + 1;
        } else {
            this.rangeMin = this.rangeMax = max;
        }
    }


    public void UpdateAnchors(float bottom, float top, bool enable) {
        // Only ever activates the object; a false enable leaves its active state as it was.
        if(!this.gameObject.activeSelf & enable){
            this.gameObject.SetActive(true);
        }
        this.MyRect.SetAnchorMaxY(top);
        this.MyRect.SetAnchorMinY(bottom);
        // Zeroing position and size makes the rect exactly fill its anchor band, so its height
        // becomes the parent's height times (top - bottom).
        this.MyRect.SetAnchoredPosY(0f);
        this.MyRect.SetSizeDeltaY(0f);
        RespondToHeightChange();
    }

    private void RespondToHeightChange(){
        // A rect 30 high with maxHeight 60 gives 0.5, which sets the text's y scale and is the
        // time at which both gradients are sampled.
        float percentHeight = this.MyRect.rect.height / maxHeight;
        runningScale.y = percentHeight;
        displayText.transform.localScale = runningScale;
        this.displayText.color = this.textColorCurve.Evaluate(percentHeight);
        this.bg.color = this.bgColorCurve.Evaluate(percentHeight);
    }

    public void SetIndex(int index) {
        if(this.RealIndex == index){
            return;
        }
        this.RealIndex = index;
        // The callback comes from SetupWedge and receives the wrapped value, not RealIndex.
        this.displayText.text = this.labelGetter.Invoke(this.WrappedIndex);
    }
}
