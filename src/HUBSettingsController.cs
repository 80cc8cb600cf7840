/*
 * Settings hub screen that shows the top HUD and hides its close button in landscape, and closes
 * any open NPC popup each time it is activated.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUBSettingsController : HUBScreenController
{
    #region Fields
    [SerializeField] private Slider _soundSlider;
    [SerializeField] private Slider _musicSlider;
    
    [SerializeField] private GameObject _closeButton;
    
    private bool _isOn;
    #endregion

    #region Properties
    protected override bool _showTopHud => GameManager.IsLandscapeAspectRatio();
    #endregion
    
    private void Start() {
        if (_closeButton) _closeButton.SetActive(GameManager.IsLandscapeAspectRatio() == false);
        // Start calls the base class's Awake, so the base setup runs here at Start time.
        base.Awake();
    }

    #region Overrides
    public override void OnActivate(HUBGroupController prevGroup)
    {
        base.OnActivate(prevGroup);
        CurrentlyOpenNPCPopup.CloseCurrentlyOpen();
    }
    #endregion

    #region Methods
    public void OnSoundFXValueChanged(float val)
    {
    }

    public void OnMusicValueChanged(float val)
    {
    }
    #endregion
}
