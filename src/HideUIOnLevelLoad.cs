/*
 * Switches its own GameObject off whenever Unity reports that a level was loaded.
 */
using UnityEngine;

public class HideUIOnLevelLoad : MonoBehaviour
{
	public void OnLevelWasLoaded(int levelIndex)
	{
		base.gameObject.SetActive(false);
	}
}
