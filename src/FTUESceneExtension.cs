/// <summary>
/// Maps MainMenu and Match to scene names, with a landscape variant picked by aspect ratio; any
/// other value falls back to its enum name.
/// </summary>
public static class FTUESceneExtension
{
    public static string ToSceneString(this FTUEScene scene)
    {
        bool isLandscape = GameManager.IsLandscapeAspectRatio();

        switch (scene)
        {
            case FTUEScene.MainMenu:
                return isLandscape ? "MainMenu_3_Landscape" : "MainMenu_3";
            case FTUEScene.Match:
                return isLandscape ? "Match_Landscape" : "Match";
        }

        return scene.ToString();
    }
}
