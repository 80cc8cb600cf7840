/*
 * Holds the PlayerPrefs keys for four dismissible confirmation prompts; IsDismissed counts a
 * prompt as dismissed only when its key exists and holds 1, and ResetDismissalPreferences deletes
 * all four keys so every prompt counts as not dismissed again.
 */
using UnityEngine;

public static class MessageDismissalPreferences
{
    public static readonly string confirm_EndTurn_CanAttack = "confirm_endturn_noattack";
    public static readonly string confirm_EndTurn_CanPlaceEnergy = "confirm_endturn_noenergy";
    public static readonly string confirm_EndTurn_CombinedAttackEnergy = "confirm_endturn_combined";
    public static readonly string confirm_Attack_CanPlaceEnergy = "confirm_attack_noenergy";

    public static void ResetDismissalPreferences()
    {
        ResetPref(confirm_EndTurn_CanAttack);
        ResetPref(confirm_EndTurn_CanPlaceEnergy);
        ResetPref(confirm_EndTurn_CombinedAttackEnergy);
        ResetPref(confirm_Attack_CanPlaceEnergy);
    }

    public static bool IsDismissed(string dismissalKey)
    {
        return PlayerPrefs.HasKey(dismissalKey) && PlayerPrefs.GetInt(dismissalKey) == 1;
    }

    private static void ResetPref(string prefName)
    {
        // The HasKey check skips keys that were never set.
        if (PlayerPrefs.HasKey(prefName))
        {
            PlayerPrefs.DeleteKey(prefName);
        }
    }
}
