using UnityEngine;

public class ModalDrawerOption : MonoBehaviour
{
	[System.Serializable]
	public class ModalOptionSetupData
	{
        public virtual ModalDrawerEntryType EntryType()
        {
            // Count is the fallback for subclasses that do not override this; overriding is what
            // maps setup data to a pool slot.
            return ModalDrawerEntryType.Count;
        }
	}

	public virtual void Setup(ModalElementContainer parentDrawer, ModalOptionSetupData setupData)
	{
		// Leave this empty, just needed to have a virtual definition
	}
	
	public virtual void PostOpenSetup()
	{
		// Optional method per entry type
	}

	/// <summary>
	/// Runs each time the option is returned to the pool; subclasses must undo what Setup set,
	/// since the same instance is reused.
	/// </summary>
	public virtual void Cleanup()
	{
		// Leave this empty, just needed to have a virtual definition
	}

	public virtual void ToggleFocus(bool state)
	{
		// Only gaining focus moves the FTUE focus point; passing false does nothing here.
		if (state == true) { FTUEMatchManager.Instance.SetFocusPosOnUI(transform); }
	}
}
