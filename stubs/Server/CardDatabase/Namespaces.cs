// Stand-in for the card database library: namespaces the game imports that hold nothing it uses (internal markers keep them present).
namespace CardDatabase.Runtime.Record { internal static class NamespaceMarker { } }
namespace CardDatabase.Runtime.Utils { internal static class NamespaceMarker { } }
