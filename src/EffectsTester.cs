/*
 * Holds an inspector-chosen effect category, attack or special condition, on a scene object.
 */
using MatchLogic;
using CardDatabase.DataAccess;
using UnityEngine;

public class EffectsTester : MonoBehaviour
{
    [SerializeField]
    private EffectType effectType;

    private enum EffectType
    {
        ATTACK,
        SPECIAL_CONDITION,
    }
}
