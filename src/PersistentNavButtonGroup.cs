/*
 * Nav button group whose Activate and Deactivate set an Animator "Visible" bool instead of the
 * base behaviour. Both set an optional second animator's "Visible" to false. IsOn and IsOff
 * compare layer 0's current state with the "On" and "Off" states, and in any other state both
 * return false.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersistentNavButtonGroup : HUBGroupController
{
    public Button navButton;
    public HUBGroupController navDestination;
    private int hashOn = Animator.StringToHash("On");
    private int hashOff = Animator.StringToHash("Off");
    private Animator anim;

    [SerializeField] Animator _optionalAnimatorDeactivate;

    protected override void Awake(){
        base.Awake();
        // The Animator is fetched after base setup; Activate, Deactivate and the state checks all
        // need it.
        anim = gameObject.GetComponent<Animator>();
    }

    public override void Activate()
    {
        anim.SetBool("Visible", true);
        // The optional animator is hidden on activation as well as deactivation.
        if(_optionalAnimatorDeactivate){
            _optionalAnimatorDeactivate.SetBool("Visible", false);
        }
    }

    public override void Deactivate()
    {
        anim.SetBool("Visible", false);
        if(_optionalAnimatorDeactivate){
            _optionalAnimatorDeactivate.SetBool("Visible", false);
        }
    }

    public bool IsOn() { return anim.GetCurrentAnimatorStateInfo(0).shortNameHash == hashOn; }
    public bool IsOff() { return anim.GetCurrentAnimatorStateInfo(0).shortNameHash == hashOff; }
}
