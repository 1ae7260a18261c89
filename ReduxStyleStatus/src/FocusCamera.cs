/*
 * Each LateUpdate places the camera at the focused bike's position plus cameraDelta, and clamps x
 * to minMap's span when that is set.
 */
using UnityEngine;

public class FocusCamera : MonoBehaviour {


    public Camera camera;
    void Start () {
	
	}
	public Vector3 cameraDelta = new Vector3(0, 1300, 0);

    public Transform minMap;

	void LateUpdate () {

        MBike focusPlayer = BikeManager.manager.GetFocusPlayer();
        if (focusPlayer != null)
            camera.transform.position = AdjustPos(focusPlayer.transform.position + cameraDelta);
    }

    Vector3 AdjustPos(Vector3 vev)
    {
        if (minMap == null)
            return vev;

        // The map is taken to span localScale.x * 5 on each side of its position: scale 100 at x 0
        // with orthographic size 200 clamps the camera's x to -300..300.
        float minX = -minMap.localScale.x * 5 + minMap.position.x;
        float maxX = minMap.localScale.x * 5 + minMap.position.x;

        float halfWidthOrthor = camera.orthographicSize;
        vev.x = Mathf.Clamp(vev.x, minX + halfWidthOrthor, maxX - halfWidthOrthor);
        return vev;
    }
}
