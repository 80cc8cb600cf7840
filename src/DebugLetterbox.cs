/*
 * Lets inspector-edited gap values drive the SwallowNativeAPI override gaps and re-run
 * letterboxing across the scene. Each frame it mirrors the showSafeZoneBoundary flag onto a
 * boundary preview object. When any gap differs from the last applied value, it writes all four
 * overrides and reapplies every PanelLetterbox and LetterboxedGapFillManager.
 */
using System;
using LANNOLIX.Letterboxing;
using LANNOLIX.SimpleExtensions;
using UnityEngine;

[RequireComponent(typeof(SwallowNativeAPI))]//so we can change override gaps
public class DebugLetterbox : MonoBehaviour
{
    [Header("Change fields to adjust the gap for screen bleed")]
    [SerializeField] [Range(0, 100)] private int gapTop, gapLeft, gapRight, gapBottom;

    [SerializeField]
    private bool showSafeZoneBoundary;
    
    [SerializeField] private GameObject boundaryRenderParent;
    [SerializeField] private PanelLetterbox boundaryRenderLetterbox;

    private SwallowNativeAPI _swallowNativeAPI = null;
    
    //I store as cur because native API has fields as gap names and override names that might not make that clear
    private int curGapTop = 0, curGapLeft = 0, curGapRight = 0, curGapBottom = 0;

    private void Awake()
    {
        // Always present because of RequireComponent, so Update uses it without a null check.
        _swallowNativeAPI = GetComponent<SwallowNativeAPI>();
    }

    void Update()
    {
        if (boundaryRenderParent != null
            && showSafeZoneBoundary != boundaryRenderParent.activeSelf)
        {
            boundaryRenderParent.SetActive(showSafeZoneBoundary);
            // The letterbox is reapplied each time the preview is shown, so it reflects the
            // overrides in force at that moment.
            if (showSafeZoneBoundary)
            {
                boundaryRenderLetterbox.ApplyLetterbox();
            }
        }

        // The cur fields hold the last values pushed, so the scene-wide search below runs only in
        // frames where an inspector gap changed.
        if (gapTop != curGapTop || gapLeft != curGapLeft || gapRight != curGapRight || gapBottom != curGapBottom)
        {
            // Chained assignment updates the override and the remembered value together.
            _swallowNativeAPI.overrideTop = curGapTop = gapTop;
            _swallowNativeAPI.overrideLeft = curGapLeft = gapLeft;
            _swallowNativeAPI.overrideRight = curGapRight = gapRight;
            _swallowNativeAPI.overrideBottom = curGapBottom = gapBottom;
            
            // Both arrays are collected before any update, and panels are reapplied before gap
            // fill managers.
            LetterboxedGapFillManager[] gapFillManagers = FindObjectsOfType<LetterboxedGapFillManager>();
            PanelLetterbox[] panelLetterboxes = FindObjectsOfType<PanelLetterbox>();
            for (int i = 0; i < panelLetterboxes.Length; i++)
            {
                panelLetterboxes[i].ApplyLetterbox();
            }

            foreach (LetterboxedGapFillManager gapFillManager in gapFillManagers)
            {
                gapFillManager.UpdateLetterboxes();
            }
            
            if (showSafeZoneBoundary)
            {
                boundaryRenderLetterbox.ApplyLetterbox();
            }
        }
    }
}
