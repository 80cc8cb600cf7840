/*
 * Post-effect that alternates between two render textures each frame. The decay material mixes the
 * incoming image with one texture while the camera is pointed at that same texture for its next
 * render, and then the roles swap.
 */
using UnityEngine;

public class RTSwap : MonoBehaviour 
{
    public RenderTexture _rt1;
    public RenderTexture _rt2;
	public Material _decayMaterial;
	public float _decayRedRate = 1.0f;
	public float _decayGreenRate = 1.0f;
	public float _decayBlueRate = 1.0f;
	public float _decayAlphaRate = 1.0f;

    bool _swap = false;
	Camera _camera;

    // Use this for initialization
    void Start() 
    {
		_camera = GetComponent<Camera>();
    }

    void OnRenderImage( RenderTexture source, RenderTexture destination )
    {
		// Materials without a _decayRate property skip the per-channel rates.
		if (_decayMaterial.HasProperty("_decayRate"))
		{
			Vector4 decayRate = new Vector4 (_decayRedRate, _decayGreenRate, _decayBlueRate, _decayAlphaRate);
			_decayMaterial.SetVector ("_decayRate", decayRate);
		}

        _decayMaterial.SetTexture( "_MixTex", ( _swap ) ? ( _rt1 ) : ( _rt2 ) );

		_camera.targetTexture = (_swap) ? (_rt1) : (_rt2);

		_swap = !_swap;

        Graphics.Blit( source, destination, _decayMaterial );
    }
}
