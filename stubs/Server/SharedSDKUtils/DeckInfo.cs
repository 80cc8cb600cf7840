// Stand-in for the shared SDK library: a player's deck (cards, cosmetics, and per-mode validity, star and last-played date).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MatchLogic;

namespace SharedSDKUtils
{
    [Serializable]
    public class DeckInfo
    {
        public string id;
        public string collectionID;
        public string deckName;
        public string deckDefinitionID;
        public string deckBox;
        public string sleeve;
        public string coin;
        public bool valid;
        public DateTime lastPlayed;
        public Dictionary<string, int> cards = new Dictionary<string, int>();
        public Dictionary<GameMode, bool> validByMode = new Dictionary<GameMode, bool>();
        public Dictionary<GameMode, bool> starredByMode = new Dictionary<GameMode, bool>();
        public Dictionary<GameMode, DateTime> lastPlayedByMode = new Dictionary<GameMode, DateTime>();

        public int size => cards == null ? 0 : cards.Values.Sum();

        public static readonly Comparison<DeckInfo> DeckNameComparison = (a, b) => string.Compare(a.deckName, b.deckName, StringComparison.OrdinalIgnoreCase);

        public bool IsValid(GameMode mode) => validByMode.TryGetValue(mode, out var v) ? v : valid;

        public void SetValid(bool valid, GameMode mode)
        {
            validByMode[mode] = valid;
        }

        public bool IsStarred(GameMode mode) => starredByMode.TryGetValue(mode, out var v) && v;

        public void SetStarred(bool starred, GameMode mode)
        {
            starredByMode[mode] = starred;
        }

        public DateTime GetLastPlayed(GameMode mode) => lastPlayedByMode.TryGetValue(mode, out var t) ? t : DateTime.MinValue;

        public void SetLastPlayed(DateTime time, GameMode mode)
        {
            lastPlayedByMode[mode] = time;
            if (time > lastPlayed)
            {
                lastPlayed = time;
            }
        }

        // Most recently played first.
        public static Comparison<DeckInfo> DeckLastPlayedComparison(GameMode mode)
        {
            return (a, b) => b.GetLastPlayed(mode).CompareTo(a.GetLastPlayed(mode));
        }

        // Starred decks first, then by name.
        public static Comparison<DeckInfo> DeckStarredNameComparison(GameMode mode)
        {
            return (a, b) =>
            {
                int starred = b.IsStarred(mode).CompareTo(a.IsStarred(mode));
                return starred != 0 ? starred : DeckNameComparison(a, b);
            };
        }

        // Set ids are the card id prefixes, e.g. "sm11" for "sm11_122".
        public List<string> GetSetIDs()
        {
            return cards.Keys.Select(c => c.Split('_')[0]).Distinct().ToList();
        }

        public static DeckInfo Copy(DeckInfo source)
        {
            var copy = (DeckInfo)source.MemberwiseClone();
            copy.cards = new Dictionary<string, int>(source.cards);
            copy.validByMode = new Dictionary<GameMode, bool>(source.validByMode);
            copy.starredByMode = new Dictionary<GameMode, bool>(source.starredByMode);
            copy.lastPlayedByMode = new Dictionary<GameMode, DateTime>(source.lastPlayedByMode);
            return copy;
        }

        // Format: "format|deck name|cardId:count,cardId:count".
        public string GetExportString(string format)
        {
            var sb = new StringBuilder();
            sb.Append(format).Append('|').Append(deckName).Append('|');
            sb.Append(string.Join(",", cards.Select(c => c.Key + ":" + c.Value)));
            return sb.ToString();
        }

        public static bool TryImportDeckString(string text, out DeckInfo deck, Action<string> onError)
        {
            deck = null;
            var parts = text?.Split('|');
            if (parts == null || parts.Length != 3)
            {
                onError?.Invoke("not a deck export string");
                return false;
            }
            var imported = new DeckInfo { id = Guid.NewGuid().ToString(), deckName = parts[1] };
            foreach (var entry in parts[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split(':');
                if (pair.Length != 2 || !int.TryParse(pair[1], out int count) || count <= 0)
                {
                    onError?.Invoke("bad card entry: " + entry);
                    return false;
                }
                imported.cards.TryGetValue(pair[0], out int have);
                imported.cards[pair[0]] = have + count;
            }
            deck = imported;
            return true;
        }
    }
}
