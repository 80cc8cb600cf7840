// Stand-in for the shared logic library: config document ids and keys.
namespace SharedLogicUtils.Config
{
    public static class ConfigUtils
    {
        public static string GetDocumentID(string documentName, string version) => documentName + "_" + version;

        public static string GetSeasonKey(uint seasonId) => "season_" + seasonId;

        public static string GetSeasonDocID_V_1_0(uint seasonId) => GetDocumentID(GetSeasonKey(seasonId), "1.0");

        public static string GetGiftKey() => "gifts";

        public static string GetGiftsDoc_V_1_0() => GetDocumentID("gifts", "1.0");
    }
}
