/*
 * Makes a list of other GameObjects follow this object's active state: enabling it activates each
 * listed object and disabling it deactivates them. With disableSelfOnStart set, Start deactivates
 * this object, and through OnDisable that also hides the listed objects.
 */
using UnityEngine;

public class ChildObjectEnableMirror : MonoBehaviour {
    [SerializeField]
    private GameObject[] _childrenToEnable;
    [SerializeField]
    private bool disableSelfOnStart;

    private void OnEnable()
    {
        // Turn on all children
        if (_childrenToEnable != null)
        {
            for (int i = 0; i < _childrenToEnable.Length; i++)
            {
                _childrenToEnable[i].SetActive(true);
            }
        }
    }
    
	private void OnDisable()
    {
        if (_childrenToEnable != null)
        {
            for (int i = 0; i < _childrenToEnable.Length; i++)
            {
                _childrenToEnable[i].SetActive(false);
            }
        }
    }

    private void Start()
    {
        if (disableSelfOnStart)
            this.gameObject.SetActive(false);
    }
}
