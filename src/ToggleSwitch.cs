public class ToggleSwitch : UnityEngine.MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Animation Pip 
	/// </summary>
	private CustomAnimation anim;

	/// <summary>
	/// The toggle
	/// </summary>
	private UnityEngine.UI.Toggle toggle;

	#endregion

	#region Functions
	/// <summary>
	/// Called when the object has been instantiate
	/// </summary>
	private void Start()
	{
		// Looks for a child named Pip under this object. If that child exists without the
		// component, GetComponentByName adds one.
		anim = Getter.GetComponentByName<CustomAnimation>(this.transform, "Pip") as CustomAnimation;
		toggle = GetComponent<UnityEngine.UI.Toggle>();
		// The listener is added in Start, so changes before Start do not animate.
		toggle.onValueChanged.AddListener(ToggleChange);
	}

	/// <summary>
	/// Change the toggle
	/// </summary>
	/// <param name="value">Whether or not to change the toggle</param>
	private void ToggleChange(bool value)
	{
		// On plays Open; off plays Close.
		bool isOpen = true;
		if (value == isOpen)
			anim.Open();
		else
			anim.Close();
	}
	#endregion
}
