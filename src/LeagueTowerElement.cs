/*
 * Lets a league tower element expose its GameObject.
 */
using UnityEngine;

public interface LeagueTowerElement
{
    GameObject GetGameObject();
}
