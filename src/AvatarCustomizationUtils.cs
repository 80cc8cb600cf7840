/*
 * Holds two plain data pairs: a GameObject with its ScrollRect, and a background texture with a
 * slider value. Each constructor only copies its arguments into public fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorGroupObjects
{
    public GameObject _localGameObject;
    public ScrollRect _localScrollRect;

    public ColorGroupObjects(GameObject go, ScrollRect sr)
    {
        _localGameObject = go;
        _localScrollRect = sr;
    }
}

public class SliderColorGroupObjects
{
    public Texture2D _backgroundTexture;
    public float _sliderValue;

    public SliderColorGroupObjects(Texture2D tex, float sValue)
    {
        _backgroundTexture = tex;
        _sliderValue = sValue;
    }
}
