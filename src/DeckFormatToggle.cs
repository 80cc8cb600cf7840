/*
 * A toggle that carries the deck format it stands for.
 */
using UnityEngine;
using SharedSDKUtils;

public class DeckFormatToggle : ImprovedToggle
{
	public DeckFormat format;
}
