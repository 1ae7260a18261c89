/*
 * Orbits this object around the vertical axis through the player root while the left mouse button
 * is held. Nothing happens before SetPlayerRootTransform supplies a root, or while the pointer is
 * over a UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerCamera : MonoBehaviour
{
    private Transform playerRootTransform;

    public void SetPlayerRootTransform(Transform t)
    {
        this.playerRootTransform = t;
    }

    void Update()
    {
        if(this.playerRootTransform != null && !EventSystem.current.IsPointerOverGameObject())
        {
            cameraRotate();
        }
    }

    void cameraRotate()
    {
        if (!Input.GetKey(KeyCode.Mouse0))
        {
            return;
        }

        float x = Input.GetAxis("Mouse X");
        transform.RotateAround(playerRootTransform.position, Vector3.up, 0);

        Vector3 point = playerRootTransform.position;
        // Yaw is horizontal mouse movement times 5 degrees, so an axis reading of 0.4 turns the
        // camera 2 degrees about the player this frame.
        transform.RotateAround(point, Vector3.up, x * 5);
    }
}
