/*
 * Renders a second camera into an HDR buffer matching its pixel size and blends it over the source
 * image with the merge shader. The buffer is rebuilt only when that size changes.
 */
using UnityEngine;

public class OccludedUnitEffect : MonoBehaviour
{
	public Camera targetCamera;

	public Shader shader;

	public Color backGroundColor = new Color(0.5f, 0.5f, 0.5f, 0f);

	private Material mergeMaterial;

	private Vector2 newResolution;

	private Vector2 oldResolution;

	private RenderTexture buffer;

	private void Start()
	{
		shader = Shader.Find("Hidden/OccludedUnitEffectShader");
		mergeMaterial = new Material(shader);
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		newResolution = new Vector2(targetCamera.pixelWidth, targetCamera.pixelHeight);
		if (oldResolution != newResolution)
		{
			oldResolution = newResolution;
			if (buffer != null)
			{
				buffer.Release();
			}
			buffer = new RenderTexture(targetCamera.pixelWidth, targetCamera.pixelHeight, 24, RenderTextureFormat.DefaultHDR);
		}
		float shadowDistance = QualitySettings.shadowDistance;
		// A shadow distance of zero drops shadows for this render only; the saved value is
		// restored right after.
		QualitySettings.shadowDistance = 0f;
		targetCamera.targetTexture = buffer;
		targetCamera.backgroundColor = backGroundColor;
		targetCamera.Render();
		QualitySettings.shadowDistance = shadowDistance;
		mergeMaterial.shader = shader;
		mergeMaterial.SetTexture("_MainTex", src);
		mergeMaterial.SetTexture("_Overlay", buffer);
		mergeMaterial.SetColor("_BGColor", backGroundColor);
		Graphics.Blit(src, dest, mergeMaterial);
	}
}
