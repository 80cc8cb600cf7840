/*
 * Static wrapper over ProfileService for reading and setting the player's display name; Initilize
 * does nothing.
 */
using RainierClientSDK;
using System;
using UnityEngine;
public static class NetworkProfile
{
    public static void Initilize()
    {
    }

    public static string GetPlayerName()
    {
        // Keeps only the text before the first '{', so "Player{12}" becomes "Player".
        return ProfileService.GetPlayerName().Split('{')[0];
    }
    public static bool SetPlayerName(string PlayerName)
    {
        // A null or empty name returns false without calling the service; otherwise the call
        // passes an empty callback and returns the service's result.
        if (!String.IsNullOrEmpty(PlayerName))
        {
            return ProfileService.SetPlayerName(PlayerName, response =>
            {
            });
        }
        return false;
    }
}
