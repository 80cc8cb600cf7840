/*
 * Base for the custom views shown beside the generic reward list: Activate shows the object and
 * keeps the reward data, Deactivate hides it, and OnCallToAction does nothing unless overridden.
 */
using SharedLogicUtils.source.DataTypes;
using UnityEngine;

public class RewardOverlayCustomView : MonoBehaviour
{
    [SerializeField]
    protected RewardOverlaysController controller;

    protected SharedLogicUtils.source.DataTypes.ItemData[] rewardData;

    /// <summary>
    /// When true, the controller shows its shared default button with this view; an override
    /// returns false to use the view's own button.
    /// </summary>
    public virtual bool useDefaultButton => true;

    public virtual void Activate(SharedLogicUtils.source.DataTypes.ItemData[] rewardData, RewardOverlaysController.RewardOptions options)
    {
        // Generic setup shared by all customs views

        gameObject.SetActive(true);
        this.rewardData = rewardData;
    }

    public virtual void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by RewardOverlaysController.CloseScreen when the screen is closed with submit.
    /// </summary>
    public virtual void OnCallToAction() { }
}
