/*
 * Every frame, sets the reference resolution to 1920×1080 when fullscreen or larger than 1467×807,
 * and otherwise to 1467×807.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowedFrameScaler : MonoBehaviour
{
	public CanvasScaler scaler;

	private void Update ()
	{
		if(Screen.fullScreen || (Screen.width > 1467 && Screen.height > 807))
		{
			scaler.referenceResolution = new Vector2(1920, 1080);
		}
		else
		{
			scaler.referenceResolution = new Vector2(1467, 807);
		}
	}
}
