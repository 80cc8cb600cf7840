// Namespaces that files import without using any type declared in them (AvatarManager, the debug overlay).
namespace _Rainier.Scripts.Database { }
namespace _Rainier._Core.Scripts.Managers { }
namespace _Rainier.Scripts.Managers.Helpers { }
namespace _Rainier.Scripts.CardDataStructures { }
namespace DebugUi.Impl { }
namespace ComSys.Utilities { }
