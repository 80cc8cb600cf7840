/*
 * Chooses a resolution controller by runtime platform and wires in its dependencies. The overloads
 * narrow down to the first, defaulting debug to false, pulling dependencies from singletons and
 * the current platform, or passing nulls for everything except screen, display and logger.
 */
using UnityEngine;

public static class ResolutionControllerFactory {
    public static IResolutionController Create(RuntimePlatform platform, LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, LANNOLIX.Coroutines.IUnmanagedCoroutineRunner anywhereCoroutine, GameManager gameManager, ResolutionManager resolutionManager, IScreen screen, IDisplay display, UnityEngine.ILogger logger, bool debug) {
        switch (platform) {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.OSXPlayer: {
                if (debug) {
                    return new DebugLandscapeResolutionController(swallowNativeAPI, anywhereCoroutine, gameManager, resolutionManager, screen, display, logger);
                }
                return new LandscapeResolutionController(swallowNativeAPI, anywhereCoroutine, resolutionManager, screen, display, logger);
            }
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android: {
                return new PortraitResolutionController(swallowNativeAPI, anywhereCoroutine, screen, display);
            }
            // Every platform not listed above, including the editor, gets the controller that
            // cannot change resolution.
            default: {
                return new EditorResolutionController(swallowNativeAPI, screen, logger);
            }
        }
    }

    public static IResolutionController Create(RuntimePlatform platform, LANNOLIX.Letterboxing.SwallowNativeAPI swallowNativeAPI, LANNOLIX.Coroutines.IUnmanagedCoroutineRunner anywhereCoroutine, GameManager gameManager, ResolutionManager resolutionManager, IScreen screen, IDisplay display, UnityEngine.ILogger logger) {
        return Create(platform, swallowNativeAPI, anywhereCoroutine, gameManager, resolutionManager, screen, display, logger, false);
    }

    public static IResolutionController Create() {
        return Create(Application.platform, LANNOLIX.Letterboxing.SwallowNativeAPI.Instance, LANNOLIX.Coroutines.AnywhereCoroutine.Instance.unmanaged, GameManager.instance, ResolutionManager.instance, new UnityScreen(), new UnityDisplay(), Debug.unityLogger);
    }

    /// <summary>
    /// With the runner and resolution manager null, the landscape controllers never start a
    /// confirmation dialog, and with no game manager the debug controller never restarts the
    /// project.
    /// </summary>
    public static IResolutionController Create(RuntimePlatform platform, IScreen screen, IDisplay display, bool debug, UnityEngine.ILogger logger = null) {
        return Create(platform, null, null, null, null, screen, display, logger, debug);
    }
}
