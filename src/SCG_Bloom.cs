/*
 * Bloom post-effect. It clamps its settings, then renders a downscaled, prefiltered copy of the
 * source with shader pass 0. It blurs that copy with pass 1 while widening the sample offsets,
 * then composites it over the source with pass 2 through _BloomTex. Each temporary render texture
 * is released as it is replaced.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SCG_Bloom : MonoBehaviour 
{
	public Shader blurShader;
	public float Threshold = 1.0f;
	public float Clamp = 1.0f;
	public float Intensity = 1.0f;
	public Color Tint = Color.white;

	public int MaxTargetSize = 256;

	public int BlurPasses = 1;
	public float Knee = 0.0f;

	public Material material;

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
		Threshold = Mathf.Clamp01(Threshold);
		Knee = Mathf.Clamp01(Knee);
		Clamp = Mathf.Clamp01(Clamp);
		Intensity = Mathf.Clamp01(Intensity);

		if (material == null)
		{
			material = new Material(blurShader);
		}

		material.SetFloat("_Threshold", Threshold);
		material.SetFloat("_Knee", Knee);
		material.SetFloat("_Clamp", Clamp);
		material.SetFloat("_Intensity", Intensity);
		material.SetColor("_Tint", Tint);

		// This is an integer downscale factor that keeps the larger side near MaxTargetSize. For
		// example, 1920x1080 with a cap of 256 gives max(7,4)=7 and a 274x154 target. Sources
		// smaller than the cap keep their size.
		int scaler = Mathf.Max(source.width / MaxTargetSize, source.height / MaxTargetSize);
		if (scaler < 1)
			scaler = 1;

		int tw = source.width / scaler;
		int th = source.height / scaler;

		RenderTexture prefiter1 = RenderTexture.GetTemporary(tw, th, 0);
		Graphics.Blit(source, prefiter1, material, 0);

		// These are half-texel diagonal offsets for the first blur pass, and each later pass adds
		// one texel to spread the kernel.
		Vector4 offsetA = new Vector4(0.5f / tw, 0.5f / th, 0.5f/tw, -0.5f/th);
		Vector4 offsetB = new Vector4(-0.5f / tw, 0.5f / th, -0.5f / tw, -0.5f / th);
		material.SetVector("_blurOffsetA", offsetA);
		material.SetVector("_blurOffsetB", offsetB);

		Vector4 offsetAd = new Vector4(1.0f / tw, 1.0f / th, 1.0f / tw, -1.0f / th);
		Vector4 offsetBd = new Vector4(-1.0f / tw, 1.0f / th, -1.0f / tw, -1.0f / th);

		// The loop starts at 1, so BlurPasses minus one blur passes run. A value of 0 or 1 runs
		// none, and the prefiltered image is used as is.
		for (int i = 1; i < BlurPasses; i++)
		{
			RenderTexture temp = RenderTexture.GetTemporary(tw, th, 0);
			Graphics.Blit(prefiter1, temp, material, 1);
			offsetA += offsetAd;
			offsetB += offsetBd;

			material.SetVector("_blurOffsetA", offsetA);
			material.SetVector("_blurOffsetB", offsetB);

			RenderTexture.ReleaseTemporary(prefiter1);
			prefiter1 = temp;
		}

		material.SetTexture("_BloomTex", prefiter1);
		Graphics.Blit(source, destination, material, 2);

		RenderTexture.ReleaseTemporary(prefiter1);
    }
}
