// Stand-in for the game server's client SDK: namespaces the game imports that hold nothing it uses (internal markers keep them present).

namespace Platform.Sdk.Models.Auth
{
    internal static class NamespaceMarker
    {
    }
}

namespace Platform.Sdk.Models.Cards
{
    internal static class NamespaceMarker
    {
    }
}

namespace Platform.Sdk.Models.DTO
{
    internal static class NamespaceMarker
    {
    }
}

namespace Platform.Sdk.Models.GameServer
{
    internal static class NamespaceMarker
    {
    }
}

namespace Platform.Sdk.Player
{
    internal static class NamespaceMarker
    {
    }
}

namespace Platform.RainierCommon
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.Card
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.ClientAnalytics
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.Config
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.Generic
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.MatchManagement.Boards.Tiles
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.Player
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.Services.Utilities
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.scripts.ClientServices
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Analytics
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Canopy
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.CardsInCollection
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Commerce.Requests
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Consent
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.DataTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.DeckService
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.MapTiles
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Match
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.MatchMaking
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Needs
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Overworld.Object
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Overworld.User
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.PlayerController
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.source.Submit
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK_DependencyData
{
    internal static class NamespaceMarker
    {
    }
}

namespace RainierClientSDK.UserAccounts
{
    public static class UserAccountSDK
    {
    }
}
