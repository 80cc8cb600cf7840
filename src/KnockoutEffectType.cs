/*
 * Two knockout effect kinds, idle and motion, with implicit values 0 and 1.
 */
using UnityEngine;

public enum KnockoutEffectType
{
    KO_Idle,
    KO_Motion,
}
