/*
 * Shows a damage or heal number on a TextMeshPro label, cleared on Awake and on each enable, with
 * colour and impact particles chosen by the value's sign.
 */
using TMPro;
using UnityEngine;

public class DamageCounterController : MonoBehaviour
{
    [SerializeField] private TextMeshPro _damageText = null;
    [SerializeField] private Color damageColor;
    [SerializeField] private Color healColor;
    [SerializeField] private GameObject impactParticles;

    private void Awake()
    {
        if (_damageText)
        {
            _damageText.text = "";
        }
    }

    public void OnEnable()
    {
        if (_damageText)
        {
            _damageText.text = "";
        }
    }

    public void Initialize(int damageVal)
    {
        if (_damageText)
        {
            // Only positive values count as damage and get a plus sign: 30 shows +30, while -20
            // shows -20 and 0 shows 0 in the heal colour without particles.
            bool isDamage = damageVal > 0;
            _damageText.text = isDamage? $"+{damageVal}" : $"{damageVal}";
            // Let devs set this, because could vary per-Card.
            _damageText.color = isDamage ? damageColor : healColor;
            impactParticles.SetActive(isDamage);
        }
    }
}
