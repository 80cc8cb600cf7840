using System.Linq;
using Xunit;

namespace Game.Tests
{
    // Job 39: private-lobby matchmaking. The lobby field (DebugMatchToggleSettings, HUBRankedController) is not in the
    // build yet; this is its input filter, LobbyCodeValidator, the deepest point in the build.
    public class MatchmakingTests
    {
        [Fact]
        public void LobbyCodeInputKeepsLettersAndDigitsUpperCasedAndRejectsTheRest()
        {
            Assert.Equal("AZQ09", new string("aZq09".Select(c => LobbyCodeValidator.Validate("", 0, c)).ToArray()));
            foreach (char c in new[] { '-', ' ', '_', 'é', 'ß', '{' })
            {
                Assert.Equal('\0', LobbyCodeValidator.Validate("AB", 2, c));
            }
        }
    }
}
