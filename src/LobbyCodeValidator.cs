/*
 * Filters typed lobby code characters: lowercase ASCII letters become uppercase, uppercase letters
 * and digits pass, and anything else returns char 0, which the input field drops.
 */
using UnityEngine;

public class LobbyCodeValidator
{
    public static char Validate(string curText, int caretPosition, char addedChar)
    {
        if (addedChar >= 'a' && addedChar <= 'z')
        {
            return char.ToUpper(addedChar);
        }

        if (addedChar >= 'A' && addedChar <= 'Z')
        {
            return addedChar;
        }

        if (addedChar >= '0' && addedChar <= '9')
        {
            return addedChar;
        }

        return (char) 0;
    }
}
