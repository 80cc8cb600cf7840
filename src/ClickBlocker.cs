/*
 * Full-screen input blocker that is shown and hidden by enabling its own GameObject, optionally
 * with an indeterminate progress view and a localized header chosen through ShowParam. While it is
 * up, it can also place guidance pointers. One of two inspector maps, picked by the current
 * landscape or portrait aspect ratio, supplies a GameObject per GuidanceImage, and SetPointerPos
 * positions, rotates and flips that object from per-orientation settings. A separate tab blocker
 * can be toggled. A black background tint fades in or out through a coroutine run on
 * AnywhereCoroutine, with at most one fade tracked in tintCoroutine at a time.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using LANNOLIX.Collections.Reorderable;
using LANNOLIX.Coroutines;
using LANNOLIX.SharedExtensions;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ClickBlocker : MonoBehaviour
{
    public enum Style
    {
        PLAIN,
        PROGRESS_INDETERMINANT
    }

    public struct ShowParam
    {
        public Style style;
        public string locIdForHeader;
    }
    /// <summary>
    /// Set from ShowParam on every Show; when the caller passes no parameter it is PLAIN, since
    /// default(ShowParam) holds the first enum member.
    /// </summary>
    public Style style { get; set; }

    [SerializeField] private GameObject _backgroundImage = null;
    [SerializeField] private UnityEngine.UI.Image _backgroundTint = null;
    [SerializeField] private GameObject _tabBlocker = null;
    [SerializeField, Reorderable] private GuidanceImage2GameObjectMap portraitGuidanceImages = null;
    [SerializeField, Reorderable] private GuidanceImage2GameObjectMap landscapeGuidanceImages = null;
    /// <summary>
    /// Tint alpha when the tint is on, 150/255 ≈ 0.588; off is 0.
    /// </summary>
    private float tintAlpha = 150f / 255f;

    [SerializeField]
    private IndeterminantProgressView _indeterminantProgress = null;

    /// <summary>
    /// Resets to the state Show builds on, with the progress view hidden and the background
    /// visible, so a later plain Show carries no leftover spinner.
    /// </summary>
    private void OnDisable()
    {
        if(_indeterminantProgress)
        {
            _indeterminantProgress.gameObject.SetActive(false); 
        }

        _backgroundImage.SetActive(true);
    }

    public void Show(ShowParam showParam = default(ShowParam))
    {
        // Unity's overloaded bool is false once the component is destroyed, so Show on a destroyed
        // blocker does nothing instead of throwing.
        if (this)
        {
            style = showParam.style;
            gameObject.SetActive(true);
            _backgroundImage.SetActive(true);

            // The progress view is hidden first and re-enabled only for the progress style, so a
            // plain Show after a progress Show clears it.
            if (_indeterminantProgress)
            {
                _indeterminantProgress.gameObject.SetActive(false);
            }

            switch (style)
            {
                case Style.PROGRESS_INDETERMINANT:
                    if (_indeterminantProgress)
                    {
                        _indeterminantProgress.gameObject.SetActive(true);
                        _indeterminantProgress.headerLocId = showParam.locIdForHeader;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    public void Hide()
    {
        if (this)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike Hide, this has no destroyed check, and it can show the blocker without resetting
    /// style or background.
    /// </summary>
    public void ToggleSelf(bool state)
    {
        gameObject.SetActive(state);
    }

    /// <summary>
    /// Inspector-editable dictionary from GuidanceImage to pointer object; when the editor meets a
    /// duplicate key, GetUniqueKey offers the next enum value.
    /// </summary>
    [System.Serializable]
    public class GuidanceImage2GameObjectMap : ReorderableDictionary<GuidanceImage, GameObject, GuidanceImage2GameObjectMap.Kvp>
    {
        [System.Serializable]
        public class Kvp : BKvp { }

        /// <summary>
        /// Assigns a unique key for any conflicting keys in the GuidanceImage enum.
        /// </summary>
        public override GuidanceImage GetUniqueKey(GuidanceImage duplicateKey)
        {
            // HACK: add one to the duplicate
            return duplicateKey + 1;
        }
    }

    /// <summary>
    /// Only the map for the current orientation is cleared; pointers in the other map keep their
    /// active state.
    /// </summary>
    public void DisablePointers()
    {
        var pointers = GameManager.IsLandscapeAspectRatio() ? landscapeGuidanceImages : portraitGuidanceImages;
        foreach (var pointer in pointers)
        {
            pointer.Value.SetActive(false);
        }
    }

    public void SetPointerPos(FTUEGuidanceImage guide, Vector3 pos)
    {
        bool isLandscapeAspectRatio = GameManager.IsLandscapeAspectRatio();
        var pointers = isLandscapeAspectRatio ? landscapeGuidanceImages : portraitGuidanceImages;
        // A GuidanceImage with no entry in the active map is ignored, and no pointer is shown.
        if (pointers.TryGetValue(guide.guidanceImage, out GameObject frame))
        {
            Transform frameTransform = frame.transform;
            // World position must be set before the offset step, because
            // GetPointerPositionWithOffset reads the local position that this assignment produces.
            frameTransform.position = pos;
            FTUEGuidanceImageSettings activeSettings = isLandscapeAspectRatio ? guide.landscapeSettings : guide.portraitSettings;
            frameTransform.localPosition = GetPointerPositionWithOffset(frame.transform, activeSettings.offset);
            frameTransform.localEulerAngles = new Vector3(0f, 0f, activeSettings.rotation);
            frameTransform.localScale = GetAbsolutePointerScaleAndFlip(frameTransform.localScale, activeSettings.flip);
            frame.SetActive(true);
        }
    }

    /// <summary>
    /// Adds the offset to the pointer's current local position and forces z to -1, discarding any z
    /// from either; e.g. local (10, 20, 0) plus offset (5, -3, 2) gives (15, 17, -1).
    /// </summary>
    private Vector3 GetPointerPositionWithOffset(Transform pointerTransform, Vector3 offset)
    {
        Vector3 localPos = pointerTransform.localPosition;
        localPos += offset;
        return new Vector3(localPos.x, localPos.y, -1f);
    }

    /// <summary>
    /// Sets only the sign of x from the flip flag, so repeated calls don't toggle it: an x of 1.2
    /// or -1.2 becomes -1.2 when flipped and 1.2 when not, and y and z are kept.
    /// </summary>
    private Vector3 GetAbsolutePointerScaleAndFlip(Vector3 pointerScale, bool isFlipped)
    {
        return new Vector3(isFlipped ? -Mathf.Abs(pointerScale.x) : Mathf.Abs(pointerScale.x), pointerScale.y, pointerScale.z);
    }

    public void ToggleTabBlocker(bool state)
    {
        if (_tabBlocker)
        {
            _tabBlocker.SetActive(state);
        }
    }

    private Coroutine tintCoroutine;

    /// <summary>
    /// A missing tint image makes this a no-op. Any running fade is stopped first so two coroutines
    /// never write the color at once, and the new fade starts from the alpha the old one reached.
    /// </summary>
    public void UseTint(bool state)
    {
        if (!_backgroundTint)
        {
            return;
        }

        if (tintCoroutine != null)
        {
            AnywhereCoroutine.Instance.unmanaged.StopCoroutine(tintCoroutine);
            tintCoroutine = null;
        }

        tintCoroutine = AnywhereCoroutine.Instance.unmanaged.StartCoroutine(TransitionTint(state));
    }

    /// <summary>
    /// Lerps from the current alpha toward the target by a factor that grows by deltaTime each
    /// frame and is applied to the already-moved value. The fade therefore ends once about a second
    /// of time has accumulated and the factor reaches 1. Time advances only while the background
    /// image is active in the hierarchy; otherwise the loop just waits. If the alpha already sits
    /// at the target, the loop is skipped.
    /// </summary>
    private IEnumerator TransitionTint(bool on)
    {
        float target = (on ? tintAlpha : 0.0f);
        float current = _backgroundTint.color.a;
        float time = 0;
        while ((on && current < target) || (!on && current > target))
        {
            if (_backgroundImage.activeInHierarchy)
            {
                time += Time.deltaTime;
                current = Mathf.Lerp(current, target, time);
                _backgroundTint.color = new Color(0f, 0f, 0f, current);
            }
            yield return null;
        }

        // Snaps to the exact target and clears the handle, marking that no fade is running.
        _backgroundTint.color = new Color(0f, 0f, 0f, target);
        tintCoroutine = null;
    }
}
