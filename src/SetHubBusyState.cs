/*
 * Clears the hub's busy state held under this component's own id, which is separate from other
 * holders' ids.
 */
using SharedLogicUtils.source.Services.Query.Responses;
using UnityEngine;

public class SetHubBusyState : MonoBehaviour
{
    private const string SETHUBBUSYSTATE_ID = "SetHubBusyState";

    public void SetHubNotBusy()
    {
        ManagerSingleton<RainierManager>.instance._mainMenuController.SetBusy(false, SETHUBBUSYSTATE_ID);
    }
}
