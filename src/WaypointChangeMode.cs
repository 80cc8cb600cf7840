/*
 * Five waypoint change modes: unchanged node, mover or anchor offset, fixed override and offset
 * multiplier.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

public enum WaypointChangeMode
{
    NODE_UNCHANGED,
    MOVER_OFFSET,
    ANCHOR_OFFSET,
    FIXED_OVERRIDE,
    MOVER_OFFSET_MULTIPLIER
}
