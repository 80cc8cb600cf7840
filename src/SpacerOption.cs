using UnityEngine;
using UnityEngine.UI;

public class SpacerOption : CardActionOption
{
    private RectTransform mTrans;

    public void SetupSpacer(float height)
    {
        if(mTrans == null)
        {
            mTrans = GetComponent<RectTransform>();
        }

        mTrans.SetSizeDeltaY(height);
        
        //Need this so the bar scales to match the size of the text
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}
