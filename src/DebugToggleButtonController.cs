// The game's own debug overlay: the persistent on-screen button that opens the overlay; its visibility is remembered.
using UnityEngine;

public class DebugToggleButtonController : DebugLayoverUiGroup
{
    private const string VisibilityPrefKey = "DebugToggleButtonVisible";

    [SerializeField] private bool visibleByDefault = true;

    public override bool IsVisible => gameObject.activeSelf;

    public override void SetVisibility(bool isVisible)
    {
        gameObject.SetActive(isVisible);
        PlayerPrefs.SetInt(VisibilityPrefKey, isVisible ? 1 : 0);
    }

    public bool GetVisibilityFromPlayerPrefsOrDefault()
    {
        return PlayerPrefs.GetInt(VisibilityPrefKey, visibleByDefault ? 1 : 0) == 1;
    }

    public void ToggleLayover()
    {
        MonoSingleton<DebugLayover>.instance.Toggle();
    }
}
