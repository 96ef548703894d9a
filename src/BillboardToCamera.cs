/*
 * Turns this object each frame to face the same direction as the main camera.
 */
using UnityEngine;

public class BillboardToCamera : MonoBehaviour
{
    Camera cam;

    void Start()
    {
        cam = Camera.main;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the facing uses the camera's final pose for the
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        if (cam == null) return;

        transform.forward = cam.transform.forward;
    }
}
