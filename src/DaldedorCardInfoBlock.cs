using UnityEngine;

/// <summary>
/// Info block of the stack overlay for the inspected card: its HP and its weakness, resistance and
/// retreat bar.
/// </summary>
public class DaldedorCardInfoBlock : MonoBehaviour
{
    [SerializeField] private Card3DHealth health;
    [SerializeField] private WeakResistRetreatBar weakResistRetreatBar;

    public void Setup(Card3D card)
    {
        if (health)
        {
            health.Init(card);
            health.ShowMaxHealth();
        }
        if (weakResistRetreatBar)
        {
            weakResistRetreatBar.SetupStrengthWeakDisplay(card);
        }
    }

    public void RefreshHPBar()
    {
        if (health)
        {
            health.RefreshHealth();
        }
    }

    /// <summary>Element 0 is weakness, 1 resistance, 2 retreat; -1 points nowhere.</summary>
    public void PointArrowAtElement(int element)
    {
        if (weakResistRetreatBar)
        {
            weakResistRetreatBar.PointArrowAtElement(element);
        }
    }
}
