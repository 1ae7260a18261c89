using UnityEngine;

/// <summary>
/// Camera rig that follows the target smoothly. The camera type (CameraSwitch.curCamera) picks
/// the offset from the target, in the target's frame; the rig looks at the target.
/// </summary>
public class SmoothMovingCamera : MonoBehaviour
{
    public Vector3[] offsets = { new Vector3(0, 2.5f, -6f), new Vector3(0, 1.6f, -3f), new Vector3(0, 8f, -12f) };
    public float smooth = 5f;

    private Transform target;
    private int cameraType;

    public void SetTarget(Transform t)
    {
        target = t;
        if (target != null)
            transform.position = TargetPosition();
    }

    public void SetCameraType(int type)
    {
        cameraType = type;
    }

    void LateUpdate()
    {
        if (target == null)
            return;
        transform.position = Vector3.Lerp(transform.position, TargetPosition(), Mathf.Clamp01(smooth * Time.deltaTime));
        transform.LookAt(target);
    }

    Vector3 TargetPosition()
    {
        Vector3 offset = offsets.Length == 0 ? Vector3.zero : offsets[Mathf.Clamp(cameraType, 0, offsets.Length - 1)];
        return target.position + target.rotation * offset;
    }
}
