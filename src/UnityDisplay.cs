/*
 * Exposes the main display's system and rendering sizes through IDisplay, reading Display.main on
 * every access.
 */
using UnityEngine;

public class UnityDisplay : IDisplay {
    public int systemWidth { get { return Display.main.systemWidth; } }
    public int systemHeight { get { return Display.main.systemHeight; } }
    public int renderingWidth { get { return Display.main.renderingWidth; } }
    public int renderingHeight { get { return Display.main.renderingHeight; } }
}
