/// <summary>
/// Panel that hosts a DebugPersistentUiNavigation, initializing it with this panel as its parent
/// group and passing show and hide on to it.
/// </summary>
public class PersistentDisplayNavPanel : DebugLayoverPanel
{
    [UnityEngine.SerializeField]
    private DebugPersistentUiNavigation navigationInPanel;

    protected override void Initialize_Custom(DebugLayover layover, DebugUiElementPool pool, DebugLayoverUiGroup parentGroup)
    {
        navigationInPanel.Initialize(layover, pool, this);
    }

    protected override void Show_Custom()
    {
        navigationInPanel.Show();
    }

    protected override void Hide_Custom()
    {
        navigationInPanel.Hide();
    }
}
