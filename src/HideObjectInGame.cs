using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Hides game object during game play. Used to hide prefabs visible only in editor.
/// </summary>
public class HideObjectInGame : MonoBehaviour
{

    #region MonoBehaviour implementation
    /// <summary>
    /// Runs on Start, so the object is visible until its first frame.
    /// </summary>
    void Start()
    {
        Hide();
    }
    #endregion

    public void Hide()
    {
        // In the map editor the object stays visible, but its collider becomes a trigger so it
        // does not block physics.
        if(GUIManager.isEditingMap)
        {
            Collider collider = GetComponentInChildren<Collider>();

            if (collider != null)
            {
                collider.isTrigger = true;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
