/*
 * Instantiates the form prefab under this object, with at most one form open at a time, and wires
 * the controller's send and close callbacks. Closing destroys the form and clears the reference,
 * so a later LaunchForm can create a new one. The static flag is shared by all launchers and is
 * set by the first Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class SendFakeInboxMessageLauncher : MonoBehaviour
{
    static bool hasCreatedDebugOptions = false;
    
    [SerializeField] private GameObject _sendFakeMessageFormPrefab = null;

    private GameObject _formInstance = null;
    
    void Awake()
    {
        if (!hasCreatedDebugOptions)
        {
            hasCreatedDebugOptions = true;
        }
    }
    
    public void LaunchForm()
    {
        // Unity's overloaded bool test is false for a destroyed object, so a form destroyed
        // elsewhere also permits a relaunch.
        if (_formInstance)
        {
            return;
        }

        _formInstance = GameObject.Instantiate(_sendFakeMessageFormPrefab, transform);

        SendFakeInboxMessageController newController = _formInstance.GetComponent<SendFakeInboxMessageController>();
        // If the prefab lacks the controller, the form still appears but has no callbacks.
        if (newController)
        {
            newController.OnSentMessagesListener = OnSentMessageCallback;
            newController.OnCloseFormListener = OnCloseFormButton;
        }
    }

    private void OnSentMessageCallback(SendFakeInboxMessageController controller)
    {
        string payload;
        controller.GenerateInboxMessage().data.TryGetValue("payload", out payload);
    }
    
    void OnCloseFormButton(SendFakeInboxMessageController sendFakeInboxMessageController)
    {
        CloseForm();
    }

    public void CloseForm()
    {
        if (_formInstance)
        {
            GameObject.Destroy(_formInstance);
            _formInstance = null;
        }
    }
}
