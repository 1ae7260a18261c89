/*
 * Free-look camera that keeps a world-space offset from the target. Space cycles which axis the
 * vertical input moves along, and mouse input turns the camera by yaw and pitch.
 */
using UnityEngine;

public class MovieCamera : MonoBehaviour {
    public Transform target;

    int mode;

    float x, y, z;
    float yaw, pitch;

    public float mul = 2;
	// Update is called once per frame
	void Update () {
        if(Input.GetKeyDown(KeyCode.Space)) {
            mode++;
            // Cycles through 0, 1 and 2 for the x, y and z axes.
            mode %= 3;
        }

        float move = Input.GetAxis("Vertical") * Time.deltaTime * mul;

        switch(mode) {
            case 0: x += move; break;
            case 1: y += move; break;
            case 2: z += move; break;
        }

        yaw += mul * Input.GetAxis("Mouse X");
        pitch -= mul * Input.GetAxis("Mouse Y");

        // The offset uses world axes, so it does not turn with the target.
        transform.position = target.position + new Vector3(x, y, z);
        transform.eulerAngles = new Vector3(pitch, yaw, 0);
	}
}
