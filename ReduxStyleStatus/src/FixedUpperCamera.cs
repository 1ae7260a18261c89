/*
 * Follows a target from behind and above its parent and looks at it. Pressing L parents the camera
 * to the target, resets height and distance, and toggles an orbit mode one frame later. Pressing P
 * speeds up the orbit. SetTarget must run first because targetPar is only set there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FixedUpperCamera : MonoBehaviour
{
    public Transform target;
    private Transform targetPar;
    public float height;
    public float distance;
    private float roteSpeed = 2;
    private float cameradistance = 7;
    private bool rote = false;

    /// <summary>
    /// The toggle waits for the end of the frame. Each L press flips rote, so a second press stops
    /// orbiting, but the camera stays parented.
    /// </summary>
    IEnumerator Step()
    {
        yield return new WaitForEndOfFrame();
        rote = !rote;
    }

    void LateUpdate () {

        if (Input.GetKeyDown(KeyCode.L))
        {
            this.transform.SetParent(target);
            this.height = 10;
            this.distance = 15;
            StartCoroutine(Step());
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Each press adds 0.5 degrees per second to the orbit speed.
            roteSpeed += 0.5f;
        }

        if (rote)
        {
            
            // Angle is in degrees. At 2 degrees per second and 60 fps, this is about 0.033 degrees
            // per frame.
            this.transform.RotateAround(target.position,target.up,roteSpeed * Time.deltaTime);
            return;
        }

        Vector3 up;
        Vector3 forward;

        // Only the vertical part of up and the horizontal part of forward are kept, and neither is
        // renormalised. A pitched parent with forward (0, 0.6, 0.8) places the camera 12 units
        // back instead of 15.
        up = new Vector3(0, targetPar.up.y, 0);
        forward = new Vector3(targetPar.forward.x, 0, targetPar.forward.z);
        

        transform.position = targetPar.position + up * height - forward * distance;
        this.transform.LookAt(target.position);
    }

    /// <summary>
    /// Requires the target to have a parent. It positions the camera at once with the same formula
    /// that LateUpdate uses.
    /// </summary>
    public void SetTarget(Transform t)
    {
        target = t;
        targetPar = target.parent;

        Vector3 up;
        Vector3 forward;

        up = new Vector3(0, targetPar.up.y, 0);
        forward = new Vector3(targetPar.forward.x, 0, targetPar.forward.z);
        

        transform.position = targetPar.position + up * height - forward * distance;
        this.transform.LookAt(target.position);
    }
}
