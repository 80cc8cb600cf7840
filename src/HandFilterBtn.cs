/*
 * A hand filter button: clicking it sets the local player's hand filter to its own filter value.
 * SetUsability toggles whether it can be clicked and tints its icon to match.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class HandFilterBtn : InteractableButton
{
	[SerializeField] private Image icon;
	private Button mbutton_backing;
	/// <summary>
	/// The Button is fetched once and cached. RequireComponent ensures one is present.
	/// </summary>
	private Button MyButton
	{
		get
		{
			if (!mbutton_backing)
			{
				return mbutton_backing = GetComponent<Button>();
			}
			return mbutton_backing;
		}
	}

	private void Awake()
	{
		// The button starts unusable until SetUsability(true) is called.
		this.SetUsability(false);
	}

	public void SetUsability(bool active)
	{
		MyButton.interactable = active;
		icon.color = active ? activeColor : inactiveColor;
	}

	public override void OnClick()
	{
		MonoSingleton<MatchManager>.instance.board.GetPlayer(PlayerID.LOCAL).hand.SetFilter(this.filter);
	}

	public void SetCount(int count)
	{
	}

	public HandFanController.FilterType filter = HandFanController.FilterType.NONE;

	public Color activeColor = Color.white;

	public Color inactiveColor = Color.white;
}
