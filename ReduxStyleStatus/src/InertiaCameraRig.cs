/*
 * Moves a Rigidbody camera toward a pivot with a spring-like force and caps its speed relative to
 * the pivot's parent body. Nothing happens until ResetPosition sets that body as the target and
 * snaps the rig to the pivot.
 */
using UnityEngine;

public class InertiaCameraRig : MonoBehaviour {

    public Transform pivot;
    public float maxVelocity;
    public float turnSpeed = 1;
    public float forceMulti;
    public float maxAllowVelocityRatioPlus = 0.2f;

    Rigidbody rb;
    Rigidbody target;

    void Awake() {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate() {
        if(target == null) {
            return;
        }

        Vector3 dirPos = pivot.position - rb.position;
        // The force grows with the distance to the pivot, so the rig lags behind and then catches
        // up.
        Vector3 force = dirPos * forceMulti;

        rb.AddForce(force);
        
        // The speed cap is the target's speed plus 20 percent by default; a target moving at 10
        // gives a cap of 12.
        if(rb.velocity.magnitude > target.velocity.magnitude * (1 + maxAllowVelocityRatioPlus)) {
            rb.velocity = rb.velocity.normalized * target.velocity.magnitude * (1 + maxAllowVelocityRatioPlus);
        }
        // When the target has stopped, the rig loses its velocity and drifts to the pivot by
        // interpolation.
        if(Mathf.Approximately(target.velocity.magnitude, 0)) {
            rb.velocity = Vector3.zero;
            rb.position = Vector3.Lerp(rb.position, pivot.position, Time.deltaTime);
        }

        

        // Near the pivot the rotation snaps to the pivot's; otherwise it turns toward the target
        // at turnSpeed.
        if(dirPos.magnitude < 0.1f) {
            rb.rotation = pivot.rotation;
            return;
        }

        Quaternion targetRot = Quaternion.LookRotation(target.position - transform.position, pivot.up);

        rb.rotation = Quaternion.Slerp(rb.rotation, targetRot, turnSpeed * Time.deltaTime);
    }

    

    public void ResetPosition() {
        // Takes the Rigidbody on the pivot, or on the nearest parent that has one.
        target = pivot.GetComponentInParent<Rigidbody>();
        transform.position = pivot.position;
        transform.rotation = pivot.rotation;
    }

}
