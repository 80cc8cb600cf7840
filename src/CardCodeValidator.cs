/*
 * Checks typed or scanned card codes and filters keystrokes in a code input field. Validate
 * rejects null or empty input at once. Otherwise it tests the character set and the hyphen-free
 * length separately and merges any failures into one flags value, so a single call can report both
 * problems. The three-argument overload wraps Validate and hands the input back unchanged as
 * prettyPrint. OnCodeInputFieldValidate works one typed character at a time and allows only
 * letters, digits and hyphens.
 */
using UnityEngine;
using System.Text.RegularExpressions;

// A class that validates whether a card code is valid and an input field char filter.
public class CardCodeValidator
{
    /// <summary>
    /// Both limits count only non-hyphen characters and are inclusive, so "AB-12" (4 characters)
    /// passes and "A-B" (2 characters) fails.
    /// </summary>
    public static int minimumCodeLengthForValidCharacters { get { return 4;} }
    public static int maximumCodeLengthForValidCharacters { get { return 25;} }

    [System.Flags]
    public enum ValidationResult
    {
        /// <summary>
        /// Valid is zero, so the result equals Valid only when no failure bit is set; "A_B" sets
        /// both InvalidCharactersFound and IncorrectNumberOfCharacters, giving 6.
        /// </summary>
        Valid = 0,
        IncorrectNumberOfCharacters = 1 << 1,
        InvalidCharactersFound = 1 << 2,
        EmptyCode = 1 << 3
    }

    public bool Validate(string code, out ValidationResult validationResult)
    {
        validationResult = ValidationResult.Valid;
        if (string.IsNullOrEmpty(code))
        {
            validationResult = ValidationResult.EmptyCode;
            return false;
        }

        // IgnoreCase lets lower-case letters pass here, so "ab-12" is accepted even though the
        // input field filter would have upper-cased them.
        if (!Regex.IsMatch(code, "^[A-Z0-9-]+$", RegexOptions.IgnoreCase))
        {
            validationResult |= ValidationResult.InvalidCharactersFound;
        }

        int charCount = GetCharacterCountLessHyphens(code);
        if (charCount < minimumCodeLengthForValidCharacters || charCount > maximumCodeLengthForValidCharacters)
        {
            validationResult |= ValidationResult.IncorrectNumberOfCharacters;
        }

        return validationResult == ValidationResult.Valid;
    }

    public static char OnCodeInputFieldValidate(string curText, int caretPosition, char addedChar)
    {
        if(addedChar >= 'a' && addedChar <= 'z')
        {
            return char.ToUpper(addedChar);
        }
        else if(addedChar >= 'A' && addedChar <= 'Z')
        {
            return addedChar;
        }
        else if(addedChar >= '0' && addedChar <= '9')
        {
            return addedChar;
        }
        else if(addedChar == '-')
        {
            return '-';
        }

        // to discard this added character, return a '\0' null character
        return '\0';
    }

    private static int GetCharacterCountLessHyphens(string code)
    {
        int count = 0;
        foreach(char c in code.ToCharArray())
        {
            if(c.ToString() != "-")
            {
                count++;
            }
        }
        return count;
    }

    public bool Validate(string code, out ValidationResult validationResult, out string prettyPrint)
    {
        bool isValid = Validate(code, out validationResult);
        prettyPrint = code;
        return isValid;
    }

    private System.Text.StringBuilder _prettyPrintBuilder = new System.Text.StringBuilder();
}
