/*
 * Orbits gearCamera around the player's first child transform by however much angle changed since
 * the last application. It then aims the camera at the player position plus eysPosOffset and adds
 * a yaw of rotateY. OnEnable first places the camera initPos.z ahead of and initPos.y above the
 * player. Nothing runs while BikeManager.manager is null.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class EquipmentCamera : MonoBehaviour
{
    public float angle = 0;
    float rotated_angle;
    public Camera gearCamera;
    public float rotateY;

    public Vector3 initPos = new Vector3(0.0f,1.0f,5.0f);
    public Vector3 eysPosOffset = new Vector3(0.0f,1.0f,0.0f);

    void Update()
    {
        if (BikeManager.manager != null)
        {
            Transform player = BikeManager.manager.GetPlayer().transform.GetChild(0);
            // Only the difference is applied: if angle is 30 and rotated_angle is 10, the camera
            // orbits 20 degrees.
            gearCamera.transform.RotateAround(player.position, player.up, angle - rotated_angle);
            gearCamera.transform.LookAt(player.position + eysPosOffset, player.up);
            gearCamera.transform.Rotate(0, rotateY, 0);

            rotated_angle = angle;
        }
    }

    void OnEnable()
    {
        if (BikeManager.manager != null)
        {
            Transform player = BikeManager.manager.GetPlayer().transform.GetChild(0);
            gearCamera.transform.position = player.position + player.forward * initPos.z + player.up * initPos.y;

            gearCamera.transform.RotateAround(player.position, player.up, angle - rotated_angle);
            gearCamera.transform.LookAt(player.position + eysPosOffset, player.up);
            gearCamera.transform.Rotate(0, rotateY, 0);

            rotated_angle = angle;
        }
    }
}
