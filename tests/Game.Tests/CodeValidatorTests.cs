/*
 * Checks the card-code validator's result flags and the per-character filters of the card-code and
 * lobby-code fields. A returned '\0' means the typed character is dropped.
 */
using Xunit;
using R = CardCodeValidator.ValidationResult;

namespace Game.Tests
{
    public class CodeValidatorTests
    {
        [Fact]
        public void CardCodeValidationReportsEveryFaultAsFlags()
        {
            var validator = new CardCodeValidator();
            R result;
            // Null and empty give the same EmptyCode result.
            Assert.False(validator.Validate(null, out result));
            Assert.Equal(R.EmptyCode, result);
            Assert.False(validator.Validate("", out result));
            Assert.Equal(R.EmptyCode, result);
            // Hyphens are allowed, yet three letters with two hyphens fail the length check while
            // four letters with one hyphen pass, and 25 characters pass but 26 do not.
            Assert.False(validator.Validate("A-B-C", out result));
            Assert.Equal(R.IncorrectNumberOfCharacters, result);
            Assert.True(validator.Validate("ab-cd", out result));
            Assert.True(validator.Validate(new string('A', 25), out result));
            Assert.False(validator.Validate(new string('A', 26), out result));
            Assert.Equal(R.IncorrectNumberOfCharacters, result);
            Assert.False(validator.Validate("ABCD EFGH", out result));
            Assert.Equal(R.InvalidCharactersFound, result);
            // Faults combine as flags: this two-character code is both too short and holds an
            // invalid character.
            Assert.False(validator.Validate("A!", out result));
            Assert.Equal(R.InvalidCharactersFound | R.IncorrectNumberOfCharacters, result);
        }

        [Fact]
        public void CodeFieldFilterUppercasesAndDropsOtherCharacters()
        {
            // Letters are upper-cased, and digits and hyphens pass; spaces and non-ASCII letters
            // are dropped.
            Assert.Equal('Q', CardCodeValidator.OnCodeInputFieldValidate("", 0, 'q'));
            Assert.Equal('7', CardCodeValidator.OnCodeInputFieldValidate("", 0, '7'));
            Assert.Equal('-', CardCodeValidator.OnCodeInputFieldValidate("", 0, '-'));
            Assert.Equal('\0', CardCodeValidator.OnCodeInputFieldValidate("", 0, ' '));
            Assert.Equal('\0', CardCodeValidator.OnCodeInputFieldValidate("", 0, 'é'));
        }

        [Fact]
        public void LobbyCodeFilterKeepsOnlyAsciiLettersAndDigitsUppercased()
        {
            // Unlike the card-code filter, the lobby filter also drops the hyphen.
            Assert.Equal('Z', LobbyCodeValidator.Validate("", 0, 'z'));
            Assert.Equal('K', LobbyCodeValidator.Validate("", 0, 'K'));
            Assert.Equal('0', LobbyCodeValidator.Validate("", 0, '0'));
            Assert.Equal('\0', LobbyCodeValidator.Validate("", 0, '-'));
            Assert.Equal('\0', LobbyCodeValidator.Validate("", 0, 'ß'));
            Assert.Equal('\0', LobbyCodeValidator.Validate("", 0, '@'));
        }
    }
}
