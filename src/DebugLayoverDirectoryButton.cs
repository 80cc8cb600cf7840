/*
 * A button whose click makes its directory setup packet the active directory. Setup and cleanup
 * need no extra work.
 */
using UnityEngine;

public class DebugLayoverDirectoryButton : DebugLayoverUiElement<EasyDebugScreen.DebugDirectory>
{
    protected override void CustomSetup(EasyDebugScreen.DebugDirectory uiSetup)
    {
        return;
    }

    protected override void CustomCleanup()
    {
        return;
    }
    
    public void OnClickDirectory()
    {
        typedSetupData.SetAsActiveDirectory();
    }
}
