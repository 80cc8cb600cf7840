/*
 * Toggle that carries an enum value chosen in the inspector and, when switched on, passes itself
 * to a registered listener, which can read that value through State.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public interface EnumToggleListener<T> where T : System.Enum
{
	void EnumToggleEnabled(EnumToggle<T> toggle);
}
public class EnumToggle<T> : GraphicColorChangeToggle where T : System.Enum
{
	[SerializeField]
	T selectedEnum;

	[SerializeField]
	private EnumToggleListener<T> toggleListener;

	public T State { get { return selectedEnum; } }

	public void SetListener(EnumToggleListener<T> listener)
	{
		toggleListener = listener;
	}

	protected override void OnToggleChanged(bool isOn)
	{
		base.OnToggleChanged(isOn);

		// Only the change to on is reported. Turning off reaches just the base hook. Nothing is
		// reported if no listener is set, or during SetState_Silent, which skips OnToggleChanged.
		if (isOn)
		{
			toggleListener?.EnumToggleEnabled(this);
		}
	}


}
