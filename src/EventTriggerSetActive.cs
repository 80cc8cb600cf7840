/*
 * Lets an event call toggle a serialized target GameObject with an int: 0 deactivates it, any
 * other value activates it, and a missing target is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventTriggerSetActive : MonoBehaviour
{
    [SerializeField] private GameObject go_setActive;

    private void Start()
    {
        bool isTargetMissing = go_setActive == null;
    }

    public void SetActive(int activeState)
    {
        var activeObject = go_setActive;        
        if (activeObject == null)
            return;

        int state = 0;
        if (activeState == 0)
            state = 0;
        else
            state = 1;

        activeObject.SetActive(state == 0 ? false : true);
    }
}
