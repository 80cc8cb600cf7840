/*
 * Blur post-effect. It copies the source into a downscaled temporary texture and runs BlurPasses
 * passes of shader pass 1, widening the offsets by one texel each time. It then draws the result
 * to the destination with pass 3, using the Tint color.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SCG_Blur : MonoBehaviour 
{
	public Shader blurShader;
	public int MaxTargetSize = 512;
    public int BlurPasses = 1;
	public Color Tint = Color.white;
	[HideInInspector]
	public bool _forceBlurBypass = false;
	private Material material;

	// Use this for initialization
    protected void Start() 
    {
        if (!SystemInfo.supportsImageEffects) 
        {
            this.enabled = false;
            return;
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {  
		BlurPasses = Mathf.Clamp(BlurPasses, 0, 6);
		MaxTargetSize = Mathf.Clamp(MaxTargetSize, 64, 2048);

		// Zero passes or the bypass flag copy the source straight to the destination without
		// creating the material.
		if (BlurPasses == 0 || _forceBlurBypass)
		{
			Graphics.Blit(source, destination);
			return;
		}

		if (material == null)
		{
			material = new Material(blurShader);
		}

		material.SetColor("_Tint", Tint);

		// This uses the same downscale as the bloom. For example, 1024x768 with a cap of 512 gives
		// a scaler of 2 and a 512x384 target.
		int scaler = Mathf.Max(source.width / MaxTargetSize, source.height / MaxTargetSize);
		if (scaler < 1)
			scaler = 1;

		int tw = source.width / scaler;
		int th = source.height / scaler;

		RenderTexture prefiter1 = RenderTexture.GetTemporary(tw, th, 0);

		Graphics.Blit(source, prefiter1);

		Vector4 offsetA = new Vector4(0.5f / tw, 0.5f / th, 0.5f/tw, -0.5f/th);
		Vector4 offsetB = new Vector4(-0.5f / tw, 0.5f / th, -0.5f / tw, -0.5f / th);
		material.SetVector("_blurOffsetA", offsetA);
		material.SetVector("_blurOffsetB", offsetB);

		Vector4 offsetAd = new Vector4(1.0f / tw, 1.0f / th, 1.0f / tw, -1.0f / th);
		Vector4 offsetBd = new Vector4(-1.0f / tw, 1.0f / th, -1.0f / tw, -1.0f / th);

		for (int i = 0; i < BlurPasses; i++)
		{
			RenderTexture temp = RenderTexture.GetTemporary(tw, th, 0);
			Graphics.Blit(prefiter1, temp, material, 1);

			offsetA += offsetAd;
			offsetB += offsetBd;
			material.SetVector("_blurOffsetA", offsetA);
			material.SetVector("_blurOffsetB", offsetB);
			
			// Each pass's input is released once it has been read, so only the latest result stays
			// allocated.
			RenderTexture.ReleaseTemporary(prefiter1);
			prefiter1 = temp;
		}

		Graphics.Blit(prefiter1, destination, material, 3);
		RenderTexture.ReleaseTemporary(prefiter1);
    }
}
