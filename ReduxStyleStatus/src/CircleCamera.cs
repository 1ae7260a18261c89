/*
 * Chase camera that each physics step is placed radius behind and height above the target. It is
 * swung sideways in proportion to how far the target turned since the previous step, smoothed by
 * smoothC, while its rotation eases toward looking at the target.
 */
using UnityEngine;

public class CircleCamera : MonoBehaviour {

    Vector3 lastForward = Vector3.zero;
    float offset;

    public float radius;
    public float height;
    public float angleMulti;
    public float smoothC;
    public float rotationDamping;

    public Transform target;

    public void SetTarget(Transform t) {
        target = t;
    }

    void FixedUpdate() {
        if(target == null) {
            return;
        }
        //offset angle
        var forward = target.forward;
        var camPos = target.position - (forward * radius);

        float angle = Vector3.Angle(forward, lastForward) * angleMulti;
        Vector3 cross = Vector3.Cross(forward, lastForward);
        // The cross product's direction against the camera's up gives the sign of the turn, so
        // left and right turns push the camera to opposite sides. For example, a 2 degree turn
        // with angleMulti 3 aims for an offset of 6 units.
        if(Vector3.Dot(cross, transform.up) < 0) {
            angle = -angle;
        }

        // smoothC is a fraction per step: 0 freezes the offset and 1 follows the new value at
        // once.
        offset = Mathf.Lerp(offset, angle, smoothC);

        lastForward = forward;

        camPos += (target.right  * offset + target.up  * height);

        transform.position = camPos;

        Quaternion TargetRotation = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, TargetRotation, Time.deltaTime *
                               rotationDamping);
    }
}
