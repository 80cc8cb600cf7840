using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LANNOLIX.Letterboxing;

/// <summary>
/// Attach to any GameObject in a scene to manage objects that have the FillLetterboxedGap 
/// component. Those objects will use the offsets from this component to change their 
/// RectTransforms.
/// </summary>
public class LetterboxedGapFillManager : MonoBehaviour
{
    [SerializeField]
    private CanvasScaler          mCanvasScaler;

    [SerializeField]
    private List<FillLetterboxedGap> letterboxFillObjs;

    private int                   panelTop;
    private int                   panelBottom;
    private int                   panelLeft;
    private int                   panelRight;

    private float                 tOffset;
    private float                 bOffset;
    private float                 lOffset;
    private float                 rOffset;

    public float TopOffset{ get { return tOffset; } }
    public float BottomOffset { get { return bOffset; } }
    public float LeftOffset { get { return lOffset; } }
    public float RightOffset { get { return rOffset; } }


    void Start()
    {
        UpdateLetterboxes();
    }

    /// <summary>
    /// Update all of the entries in the Letterbox Fill List based on the current
    /// Letter Boxed API resolution.
    /// </summary>
    public void UpdateLetterboxes()
    {
        // Without a scaler the offsets keep their earlier values and no filler is updated.
        if (mCanvasScaler == null)
        {
            return;
        }

        // request the total blocked out screen area
        SwallowNativeAPI.Instance.api.RequestSafeScreenArea(out panelTop, out panelBottom, out panelLeft,
            out panelRight);

        LANNOLIXLog.Log("Safe Screen Dims: t=" + panelTop + ", b=" + panelBottom + ", l=" +
            panelLeft + ", r=" + panelRight + " ResolutionSettings.ratio=" + ResolutionSettings.ratio, 6);

        // convert screen dimensions to reference resolution dimensions
        float scale = (float)panelLeft / (float)Screen.width;
        lOffset = mCanvasScaler.referenceResolution.x * scale;

        scale = (float)panelTop / (float)Screen.height;
        tOffset = mCanvasScaler.referenceResolution.y * scale;

        // The right and bottom values are treated as the far edge of the safe area, so the gap is
        // 1 minus the ratio. For example, 1140 on a 1200 px screen with a reference width of 1920
        // gives 96 units.
        scale = 1.0f - ((float)panelRight / (float)Screen.width);
        rOffset = mCanvasScaler.referenceResolution.x * scale;

        scale = 1.0f - ((float)panelBottom / (float)Screen.height);
        bOffset = mCanvasScaler.referenceResolution.y * scale;

        // update every screen gap filler's rect transform
        foreach (FillLetterboxedGap o in letterboxFillObjs)
        {
            // Destroyed entries are skipped; the context menu below removes them from the list.
            if (o)
            {
                o.SetRectToOffsetLetterbox(lOffset, tOffset, rOffset, bOffset);
            }
        }
    }

    /// <summary>
    /// Gets the offsets of the safezone after letterboxing
    /// </summary>
    public void GetSafezoneOffsets(out float top, out float bottom, out float left, out float right)
    {
        top = tOffset;
        bottom = bOffset;
        left = lOffset;
        right = rOffset;
    }

    [ContextMenu("Clean letterboxFillObjs")]
    private void CleanElements()
    {
        letterboxFillObjs.RemoveAll(element => element == null);
    }
}
