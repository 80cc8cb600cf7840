/*
 * Each frame, sets this RectTransform's height offset so that it fills what a driving rect leaves
 * of a fixed fill height, using GetHeightComplement. PreSetFinalHeight makes it size against a
 * target height in advance. That lasts until the driving rect actually reaches the target, and
 * then the preset clears itself.
 */
using UnityEngine;

public class RectSizeDeltaComplement : MonoBehaviour
{
    [SerializeField] private RectTransform drivingRect;
    [SerializeField] private RectTransform rectToFill;
    [SerializeField] private float minDrivingRectHeight = 100f;

    private RectTransform myRect;
    private float fillHeight;
    private bool heightPreset;
    private float targetHeight;

    private void Awake()
    {
        myRect = GetComponent<RectTransform>();
    }

    private void Start()
    {
        // Read once here, so later size changes of rectToFill are not picked up.
        fillHeight = rectToFill.rect.height;
    }

    private void Update()
    {
        if (!drivingRect)
            return;

        if (!heightPreset)
        {
            myRect.SetSizeDeltaY(GetHeightComplement(drivingRect.rect.height));
        }
        else
        {
            myRect.SetSizeDeltaY(GetHeightComplement(targetHeight));

            if (Mathf.Approximately(targetHeight, drivingRect.rect.height))
            {
                ClearPresetHeight();
            }
        }
    }

    private float GetHeightComplement(float drivingHeight)
    {
        // Driving heights below minDrivingRectHeight count as that minimum. With a fill of 800 and
        // an anchored y of 0, a driving height of 300 gives 500, while 50 gives 800 - 100 = 700.
        return fillHeight + myRect.anchoredPosition.y -
               (drivingHeight < minDrivingRectHeight ? minDrivingRectHeight : drivingHeight);
    }

    public void SetDrivingRect(RectTransform newDrivingRect)
    {
        drivingRect = newDrivingRect;
    }

    /// <summary>
    /// Overrides current height, then clears after the driving rect is that height
    /// </summary>
    /// <param name="finalHeight"></param>
    public void PreSetFinalHeight(float finalHeight)
    {
        heightPreset = true;
        targetHeight = finalHeight;
    }

    /// <summary>
    /// Resumes setting height based on the driving rect's current height, instead of a preset height.
    /// </summary>
    public void ClearPresetHeight()
    {
        Debug.Log($"CSRC preset height cleared");
        heightPreset = false;
        targetHeight = 0f;
    }
}
