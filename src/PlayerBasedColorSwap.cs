/*
 * Tints every listed UI Graphic with the player or opponent colour set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerBasedColorSwap : MonoBehaviour
{
    [SerializeField] private List<Graphic> colorizedGraphics = new List<Graphic>();

    [SerializeField, ColorUsage(false)] private Color playerColor = new Color(.0F, .365F, .905F);
    [SerializeField, ColorUsage(false)] private Color opponentColor = new Color(.85F, .129F, .133F);

    public void SetColorForPlayer(PlayerID whichPlayer)
    {
        // Only OPPONENT gets opponentColor; every other PlayerID uses playerColor.
        var targetColor = whichPlayer == PlayerID.OPPONENT ? opponentColor : playerColor;

        foreach (var graphic in colorizedGraphics)
        {
            graphic.color = targetColor;
        }
    }

    /// <summary>
    /// Maps OpponentRed to OPPONENT and every other state to LOCAL, then calls the PlayerID
    /// overload.
    /// </summary>
    public void SetColorForPlayer(MessageBarBgState bgState) => SetColorForPlayer(bgState == MessageBarBgState.OpponentRed ? PlayerID.OPPONENT : PlayerID.LOCAL);
}
