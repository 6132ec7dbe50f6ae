/*
 * Keeps a gadget's renderer see-through until the mouse pointer is over its collider, then shows
 * it at hoverAlpha. Awake gives the object its own material copy. Update raycasts against this
 * object's collider alone each frame and calls the enter or exit handler only when that state
 * changes.
 */
using UnityEngine;

public class EditorGadgetTransparency : MonoBehaviour
{
    private Material workMat;
    private bool mouseInside;
    public float transparentAlpha = 0.2f;
    public float hoverAlpha = 1;

    private void Awake()
    {
        // Alpha changes go to this copy only, so other objects sharing the source material keep
        // their own alpha.
        workMat = Instantiate(GetComponent<Renderer>().material);
        GetComponent<Renderer>().material = workMat;
        SetAlpha(transparentAlpha);
    }

    private void Update()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        bool raycasthit = (GetComponent<Collider>().Raycast(ray, out hit, float.MaxValue));
        if (raycasthit)
        {
            if (!mouseInside)
            {
                OnMouseEnter();
            }
            mouseInside = true;
        }
        else
        {
            if (mouseInside)
            {
                OnMouseExit();
            }
            mouseInside = false;
        }
    }

    private void OnMouseEnter()
    {
        SetAlpha(hoverAlpha);
    }

    private void OnMouseExit()
    {
        SetAlpha(transparentAlpha);
    }

    private void SetAlpha(float alpha)
    {
        Color color = workMat.color;
        color.a = alpha;
        workMat.color = color;
    }
}
