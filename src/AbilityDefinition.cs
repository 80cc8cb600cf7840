/*
 * ScriptableObject asset that stores an ability's display name, description and board positions it
 * targets.
 */
using System.Collections.Generic;
using MatchLogic;
using UnityEngine;

[CreateAssetMenu(fileName = "Ability Definition", menuName = "Pokémon/Attacks/Ability Definition", order = 2)]
public class AbilityDefinition : ScriptableObject
{
	public List<BoardPos> Targets;

	public string AbilityName;

	public string AbilityDescription;
}
