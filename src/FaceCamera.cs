/*
 * Turns the object's forward axis toward the main camera at start and on every frame.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    private void Start()
    {
        transform.LookAt(Camera.main.transform);
    }

    private void Update()
    {
        transform.LookAt(Camera.main.transform);
    }
}
