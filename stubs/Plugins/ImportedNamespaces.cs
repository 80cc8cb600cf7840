// Replacement for plug-in namespaces that src imports without using any of their types (MEC, Rewired, NaughtyAttributes, AltUnity driver parts, SceneTools, MaterialUI, Massive).
namespace MEC { internal static class Imported { } }
namespace Rewired { internal static class Imported { } }
namespace NaughtyAttributes { internal static class Imported { } }
namespace AltUnityTester { internal static class Imported { } }
namespace AltUnityTester.AltUnityDriver.Commands { internal static class Imported { } }
namespace AltUnityTester.AltUnityDriverTestScripts { internal static class Imported { } }
namespace AltUnityTesterNameSpace { internal static class Imported { } }
namespace AltUnityTesterInternal { internal static class Imported { } }
namespace AltTester.AltUnityTester { internal static class Imported { } }
namespace SceneTools { internal static class Imported { } }
namespace MaterialUI { internal static class Imported { } }
namespace Massive { internal static class Imported { } }
