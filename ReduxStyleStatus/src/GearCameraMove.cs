/*
 * Orbits the camera around the target about the world vertical axis. OnEnable places it at
 * startTarget and records that offset. Each physics step rotates the offset by angle degrees,
 * which is set from outside, and turns the camera to face the target using yaw only. When no
 * target is assigned, the player's EyePosition child is used.
 */
using UnityEngine;


public class GearCameraMove : MonoBehaviour
{
    public float angle;
    public Transform target;
    public Transform startTarget;

    Vector3 distV;
    private void OnEnable()
    {
        if (target == null)
        {
            var player = BikeManager.manager.GetPlayer();
            target = player.transform.Find("EyePosition");
        }
        transform.position = startTarget.position;
        var rot = Quaternion.LookRotation(target.position - transform.position, target.up);

        // Only the yaw is kept, so the camera stays level.
        transform.rotation = Quaternion.Euler(0, rot.eulerAngles.y, 0);
        distV = transform.position - target.position;
        angle = 0;
    }

    void FixedUpdate()
    {
        // Keeps angle within one turn. Negative values stay negative, and Euler treats them the
        // same as their positive equivalents.
        angle %= 360;
        Vector3 dv = distV;
        Quaternion rot = Quaternion.Euler(0, angle, 0);
        dv = rot * dv;
        transform.position = target.position + dv;

        Quaternion tRot = Quaternion.LookRotation(target.position - transform.position, target.up);
        transform.rotation = Quaternion.Euler(0, tRot.eulerAngles.y, 0);

    }
}
