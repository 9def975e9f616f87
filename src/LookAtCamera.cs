/*
 * Turns this object toward the main camera each frame after updates, or in inverted mode points
 * its forward axis away from the camera along the camera-to-object direction.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private enum Mode
    {
        LookAt,
        LookAtInverted,
    }

    [SerializeField] private Mode mode;

    private void LateUpdate()
    {
        switch (mode)
        {
            case Mode.LookAt:
                transform.LookAt(Camera.main.transform);
                break;
            case Mode.LookAtInverted:
                Vector3 directionFromCamera = transform.position - Camera.main.transform.position;
                transform.LookAt(transform.position + directionFromCamera);
                break;
            default:
                transform.LookAt(Camera.main.transform);
                break;
        }
    }
}
