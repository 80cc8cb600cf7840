/*
 * Drives one animator bool, "Visible" by default, forcing it to true whenever the component is
 * enabled, and exposes the bool's hash so AnimatedSetActive can clear the same parameter.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class EnabledAnimation : MonoBehaviour
{
    [SerializeField] private string animKey = "Visible";

    private Animator anim;
    public int animKeyHash { get; private set; }

    private void Awake()
    {
        anim = GetComponent<Animator>();
        // The hash is computed once, in Awake, so changing animKey afterwards leaves animKeyHash
        // pointing at the old name.
        animKeyHash = Animator.StringToHash(animKey);
    }

    private void OnEnable()
    {
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        anim.SetBool(animKey, true);
    }

    public void SetAnimBool(bool val)
    {
        if (!anim)
        {
            anim = GetComponent<Animator>();
        }
        anim.SetBool(animKey, val);
    }
}
