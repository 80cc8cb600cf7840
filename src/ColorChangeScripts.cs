/*
 * Drives hair color selection. Each ColorModGroup samples a color from its gradient image at the
 * slider position, shows it on its knob and toggle, and writes it to the hair material.
 * ColorSample wires five toggles: any change hides all sliders, then shows the chosen one and
 * reapplies its group. Initialize must run before ProcessSlider, because ProcessSlider reads the
 * texture and renderer that Initialize stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ColorModGroup
{
    public Toggle _colorToggle;
    public Slider _colorSlider;
    public Image _knob;
    public Image _backgroundGradient;

    private Texture2D _sampleTexture;
    private Renderer _meshRenderer;

    public void Initialize(Renderer meshRenderer)
    {
        // The 'as' cast leaves this null when the gradient's texture is not a Texture2D, and
        // ProcessSlider would then throw on it.
        _sampleTexture = _backgroundGradient.mainTexture as Texture2D;
        _meshRenderer = meshRenderer;

        // Refresh
        ProcessSlider(0.0f);
    }

    public void ProcessSlider(float val)
    {
        // The slider value maps across the texture width along the middle row. For example, 0.5 on
        // a 256-pixel-wide gradient samples column 128.
        float fPixel = _sampleTexture.width * val;
        Color col = _sampleTexture.GetPixel((int)fPixel, _sampleTexture.height / 2);

        _knob.color = col;
        _colorToggle.image.color = col;

        // Reading .material gives this renderer its own material instance, so the color does not
        // reach other objects that share the original.
        _meshRenderer.material.SetColor("_HairColor2", col);
    }
}

public class ColorSample : MonoBehaviour 
{
    public Toggle _brown;
    public Toggle _blonde;
    public Toggle _red;
    public Toggle _green;
    public Toggle _pink;

    public Slider _brownS;
    public Slider _blondeS;
    public Slider _redS;
    public Slider _greenS;
    public Slider _pinkS;

    public Renderer _hairRenderer;
    public List<ColorModGroup> _colorModGroup = new List<ColorModGroup>();

    // Use this for initialization
    void Start ( ) 
    {
        _brownS.value = 0.5f;
        _blondeS.value = 0.5f;
        _greenS.value = 0.5f;
        _redS.value = 0.5f;
        _pinkS.value = 0.5f;

        _brown.onValueChanged.AddListener(ToggleBrown);
        _blonde.onValueChanged.AddListener(ToggleBlonde);
        _red.onValueChanged.AddListener(ToggleRed);
        _green.onValueChanged.AddListener(ToggleGreen);
        _pink.onValueChanged.AddListener(TogglePink);

        for (int i = 0; i < _colorModGroup.Count; i++)
        {
            _colorModGroup[i].Initialize(_hairRenderer);
            // Each group's slider updates only its own group when it changes.
            _colorModGroup[i]._colorSlider.onValueChanged.AddListener(_colorModGroup[i].ProcessSlider);
        }

        // Default
        ToggleBrown(true);
    }

	public void ToggleBrown ( bool val )
    {
        TurnAllOff();
        // A false value still hides every slider and reapplies this color; only true makes this
        // slider visible.
        _brownS.gameObject.SetActive(val);
        SetSelection(_brownS);
    }

    public void ToggleBlonde ( bool val )
    {
        TurnAllOff();
        _blondeS.gameObject.SetActive(val);
        SetSelection(_blondeS);
    }

    public void ToggleRed ( bool val )
    {
        TurnAllOff();
        _redS.gameObject.SetActive(val);
        SetSelection(_redS);
    }

    public void ToggleGreen ( bool val )
    {
        TurnAllOff();
        _greenS.gameObject.SetActive(val);
        SetSelection(_greenS);
    }

    public void TogglePink ( bool val )
    {
        TurnAllOff();
        _pinkS.gameObject.SetActive(val);
        SetSelection(_pinkS);
    }

    public void TurnAllOff()
    {
        _brownS.gameObject.SetActive(false);
        _blondeS.gameObject.SetActive(false);
        _redS.gameObject.SetActive(false);
        _greenS.gameObject.SetActive(false);
        _pinkS.gameObject.SetActive(false);
    }

    public void SetSelection ( Slider selectedSlider )
    {
        for (int i = 0; i < _colorModGroup.Count; i++)
        {
            // Only groups whose slider is the selected one are updated, so a slider that is not in
            // any group changes nothing.
            if ( selectedSlider == _colorModGroup[i]._colorSlider )
            {
                _colorModGroup[i].ProcessSlider(selectedSlider.value);
            }
        }
    }
}
