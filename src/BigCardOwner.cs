/*
 * Tapping any card held by this owner sends the big card menu back.
 */
using LANNOLIX.Commands;
using UnityEngine;

public class BigCardOwner : BaseCardOwner
{
	[SerializeField]
	private BigCardMenu menu;

	public override void OnCardTapped(Card3D card, Vector2 touchPosScreen, bool isAltPress)
	{
		menu.navigator.GoBack();
	}
}
