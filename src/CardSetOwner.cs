/*
 * Keeps a running count of the cards held by this owner and mirrors it in a text label and a
 * counter animator. Each gain increments the count and fires Increase, and each removal decrements
 * it and fires Decrease. The first gain from zero also turns the animator's isOn flag on.
 */
using TMPro;
using UnityEngine;
using _Rainier.Scripts.Decorators;

public class CardSetOwner : PlayerCardOwner
{
    [Header("References")]
    [SerializeField, RequiredDecorator("Required for setting counter text")]
    private TextMeshPro counterText;

    [SerializeField, RequiredDecorator("Required for counter interactions")]
    private Animator counterAnim;

    /// <summary>
    /// Starts at zero and shows as a plain integer; for example, three gains followed by one
    /// removal display 2.
    /// </summary>
    protected int cardCount;

    private static readonly int AnimTriggerHash_Increase = Animator.StringToHash("Increase");
    private static readonly int AnimTriggerHash_Decrease = Animator.StringToHash("Decrease");
    private static readonly int AnimBoolHash_IsOn = Animator.StringToHash("isOn");

    public override bool IsPersistentOwner => true;

    public override void Init(PlayerController controller)
    {
        base.Init(controller);
    }

    protected override void ProcessCardGainedResult(OwnerData data, bool gainedFromDrop)
    {
        base.ProcessCardGainedResult(data, gainedFromDrop);
        // This is checked before the increment, so isOn is set only on the step from 0 to 1.
        if (cardCount == 0)
        {
            counterAnim.SetBool("isOn", true);
        }

        ++cardCount;
        UpdateCounter(1);
    }

    protected override void ProcessCardRemovalResult(OwnerData data, bool droppingCard)
    {
        base.ProcessCardRemovalResult(data, droppingCard);
        --cardCount;
        UpdateCounter(-1);
    }

    protected void UpdateCounter()
    {
        if (counterText != null)
        {
            counterText.SetText(cardCount.ToString());
        }
    }

    /// <summary>
    /// The text is refreshed first in every case. A positive direction fires Increase, a negative
    /// one fires Decrease, and zero sets isOn.
    /// </summary>
    protected void UpdateCounter(int direction)
    {
        UpdateCounter();

        if (counterAnim)
        {
            if (direction > 0)
            {
                counterAnim.SetTrigger(AnimTriggerHash_Increase);
            }

            if (direction < 0)
            {
                counterAnim.SetTrigger(AnimTriggerHash_Decrease);
            }

            if (direction == 0)
            {
                counterAnim.SetBool(AnimBoolHash_IsOn, true);
            }
        }
    }
}
