/*
 * Shrinks and grows its own height opposite to the movement of a ScrollRect's content, keeping it
 * between minSizeDeltaY and the height it had at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiddenScrollDrawer : MonoBehaviour {

    [SerializeField]
    private ScrollRect scroller;

    [SerializeField]
    private float minSizeDeltaY;
    
    private RectTransform myRect;
    private float maxAnchoredHeight;    

    private RectTransform content;
    private float prevContentPosY;
	// Use this for initialization
	void Start () {
        myRect = (RectTransform)transform;
        content = scroller.content;
        scroller.onValueChanged.AddListener(OnScroll);

        prevContentPosY = content.anchoredPosition.y;
        maxAnchoredHeight = myRect.sizeDelta.y;
    }

    public void OnScroll(Vector2 normalizedScrollPos)
    {
        // Normalized positions outside 0..1 are skipped without updating prevContentPosY, so the
        // next in-range delta also includes that movement.
        if(normalizedScrollPos.y < 0 || normalizedScrollPos.y > 1)
        {
            return;
        }

        float currPos = content.anchoredPosition.y;
        float posDelta = currPos - prevContentPosY;
        prevContentPosY = currPos;

        // Content moving up by 30 turns a sizeDelta y of 200 into 170; moving back down grows it
        // again, capped at the Start height.
        float newSizeDeltaY = myRect.sizeDelta.y - posDelta;

        if (newSizeDeltaY > maxAnchoredHeight)
        {
            newSizeDeltaY = maxAnchoredHeight;
        }
        else if (newSizeDeltaY < minSizeDeltaY)
        {
            newSizeDeltaY = minSizeDeltaY;
        }

        myRect.SetSizeDeltaY(newSizeDeltaY);
    }    
}
