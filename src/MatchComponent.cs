/*
 * Component base carrying a match manager reference that is hidden from the inspector.
 */
using UnityEngine;

public class MatchComponent : MonoBehaviour
{
    [HideInInspector]
    public MatchManager match;
}
