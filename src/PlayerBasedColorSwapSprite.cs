/*
 * Applies the same player or opponent tint to SpriteRenderers: OPPONENT gets opponentColor and any
 * other PlayerID gets playerColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerBasedColorSwapSprite : MonoBehaviour
{
    [SerializeField] private List<SpriteRenderer> colorizedSprites = new List<SpriteRenderer>();

    [SerializeField, ColorUsage(false)] private Color playerColor = new Color(.0F, .365F, .905F);
    [SerializeField, ColorUsage(false)] private Color opponentColor = new Color(.85F, .129F, .133F);

    public void SetColorForPlayer(PlayerID whichPlayer)
    {
        var targetColor = whichPlayer == PlayerID.OPPONENT ? opponentColor : playerColor;

        foreach (var sprite in colorizedSprites)
        {
            sprite.color = targetColor;
        }
    }
}
