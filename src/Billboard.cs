/*
 * Turns this object toward the main camera every frame: aligned with the view plane when
 * orthographic, aimed at the camera otherwise.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Camera cam;

    private void Awake()
    {
        cam = Camera.main;
    }

    void Update()
    {
        if (cam.orthographic)
        {
            transform.rotation = Quaternion.LookRotation(-cam.transform.forward);
        }
        else
        {
            transform.LookAt(cam.transform);
        }
    }
}
