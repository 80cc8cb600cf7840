/*
 * Sets a RectTransform's uniform local scale to one of its rect dimensions times scaleOffset, and
 * recomputes it whenever the rect's size changes, in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AspectRatioScaleFitter : MonoBehaviour {
	[SerializeField]
	private float scaleOffset = .5f;
	[SerializeField]
	private AspectMode mode = AspectMode.HeightControlsScale;
	private RectTransform myRect;
    void Start () {
		myRect = GetComponent<RectTransform>();
		SetSize();
	}
    void OnRectTransformDimensionsChange () {
		// The size-change callback can arrive before Start, so the RectTransform is fetched here
		// if it is still unset.
		if (myRect == null) myRect = GetComponent<RectTransform>();
		SetSize();
	}
	void SetSize() {
		switch (mode) {
			case AspectMode.None:
				break;
			case AspectMode.WidthControlsScale:
					var scale = myRect.rect.width;
					// Example: a width of 2 with an offset of 0.5 gives a scale of (1, 1, 1).
					myRect.localScale = new Vector3(scale * scaleOffset, scale * scaleOffset, scale * scaleOffset);
				break;
			case AspectMode.HeightControlsScale:
					var yscale = myRect.rect.height;
					myRect.localScale = new Vector3(yscale * scaleOffset, yscale * scaleOffset, yscale * scaleOffset);
				break;
		}
	}
}
