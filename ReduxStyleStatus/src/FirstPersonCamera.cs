/*
 * Copies targetPt's position and rotation onto this camera after each frame's updates, and once
 * when it is enabled, so it matches immediately.
 */
using UnityEngine;

public class FirstPersonCamera : MonoBehaviour
{

    // Update is called once per frame
    void LateUpdate()
    {
        transform.position = targetPt.position;
        transform.rotation = targetPt.rotation;
    }

    public Transform targetPt;


    private void OnEnable()
    {
        transform.position = targetPt.position;
        transform.rotation = targetPt.rotation;
    }
}
