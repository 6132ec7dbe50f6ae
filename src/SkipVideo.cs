/*
 * Shows a skip hint for two seconds after enabling or any mouse movement. Escape stops the GUI
 * manager's video and reports it as ended.
 */
using UnityEngine;

public class SkipVideo : MonoBehaviour
{
	private float labelCounter;

	private Vector3 lastCursorPos;

	private void OnEnable()
	{
		labelCounter = 2f;
	}

	private void Update()
	{
		if (Input.mousePosition != lastCursorPos)
		{
			labelCounter = 2f;
		}
		lastCursorPos = Input.mousePosition;
		if (labelCounter > 0f)
		{
			// Unscaled time keeps the countdown running even at time scale zero.
			labelCounter -= Time.unscaledDeltaTime;
		}
		if (GUIManager.GetInstance().videoPlayer.gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape))
		{
			Input.ResetInputAxes();
			GUIManager.GetInstance().videoPlayer.Stop();
			GUIManager.GetInstance().VideoEnded(GUIManager.GetInstance().videoPlayer);
		}
	}

	private void OnGUI()
	{
		if (labelCounter > 0f)
		{
			GUI.Label(new Rect(0f, 0f, 500f, 50f), Texts.GetText("UI.Generic.SkipVideoLabel"));
		}
	}
}
