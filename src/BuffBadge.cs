/*
 * A badge type that adds nothing to the base Card3DBadge behavior.
 */
using UnityEngine;

public class BuffBadge : Card3DBadge {

}
