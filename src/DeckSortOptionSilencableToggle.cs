/*
 * Adds nothing to SilencableToggle and exists only as a separate component type.
 */
using UnityEngine;

public class DeckSortOptionSilencableToggle : SilencableToggle
{
}
