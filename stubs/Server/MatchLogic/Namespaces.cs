// Stand-in for the match rules library: namespaces the game imports that hold nothing it uses (internal markers keep them present).
namespace MatchLogic.Systems { internal static class NamespaceMarker { } }
namespace MatchSequenceData { internal static class NamespaceMarker { } }
