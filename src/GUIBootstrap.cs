/*
 * Spawns the GUI manager prefab on Awake only when no instance exists yet.
 */
using UnityEngine;

public class GUIBootstrap : MonoBehaviour
{
    public GameObject guiManagetPrefab;

    private void Awake()
    {
        if (GUIManager.GetInstance() == null)
        {
            Instantiate(guiManagetPrefab);
        }
    }
}
