/*
 * Card whose text fallback does nothing, so a failed load shows nothing.
 */
using UnityEngine;

public class CardBasic : Card
{
	protected override void LoadTextVersion()
	{
	}
}
