/*
 * Each LateUpdate, frames all targets with the main camera. It centres on the average of their
 * positions and sizes the orthographic view to fit their bounding box plus padding, never below
 * minOrthographicSize. LateUpdate lets the targets finish moving first. With no targets, it keeps
 * the last computed position and size.
 */
using UnityEngine;

public class CameraTracking : MonoBehaviour
{
    public Transform[] targets; //Set this in inspector or script
    public float padding = 2f;
    public float minOrthographicSize = 5f;

    private Camera cam;
    private Vector3 targetPos;
    private float targetOrtho;
    private float camHeight, camWidth;


    void Awake()
    {
        cam = Camera.main;
        targetPos = transform.position;
        targetOrtho = cam.orthographicSize;
    }

    void LateUpdate()
    {
        if (targets.Length > 0)
        {
            targetPos = targets[0].position;
            var minX = targets[0].position.x;
            var maxX = targets[0].position.x;
            var minY = targets[0].position.y;
            var maxY = targets[0].position.y;
            for (var i = 1; i < targets.Length; ++i)
            {
                targetPos += targets[i].position;
                if (targets[i].position.x < minX)
                {
                    minX = targets[i].position.x;
                }
                else if (targets[i].position.x > maxX)
                {
                    maxX = targets[i].position.x;
                }
                if (targets[i].position.y < minY)
                {
                    minY = targets[i].position.y;
                }
                else if (targets[i].position.y > maxY)
                {
                    maxY = targets[i].position.y;
                }

            }
            // Average position: targets at x = -4 and 6 and y = 0 and 2 give a centre of (1, 1).
            targetPos /= targets.Length;
            // Only x and y follow the targets; the camera keeps its own depth in front of them.
            targetPos.z = transform.position.z;

            // Orthographic size is half the view height, so half the width is divided by the
            // aspect ratio. Continuing the example with aspect 2: 10/2/2 = 2.5, which beats half
            // the height (1); adding padding 2 gives 4.5, raised to the minimum of 5.
            targetOrtho = (maxX - minX)/2/cam.aspect;

            if (targetOrtho < (maxY - minY) / 2)
            {
                targetOrtho = (maxY - minY) / 2;
            }

            targetOrtho += padding;

            if (targetOrtho < minOrthographicSize)
            {
                targetOrtho = minOrthographicSize;
            }
        }
        // A blend factor of 1 puts the camera exactly on the computed position and size each
        // frame.
        transform.position = Vector3.Lerp(transform.position, targetPos, 1f);
        cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetOrtho, 1f);
    }
}
