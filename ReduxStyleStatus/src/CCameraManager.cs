/*
 * Holds five cameras and switches which one is active. AssignCameraTarget points the two
 * spline-following cameras at the bike and the look-at camera and its field-of-view helper at the
 * bike's EyePosition child. ChangeCamera then shows at most one camera at a time.
 */
using UnityEngine;
using UnityStandardAssets.Cameras;

public class CCameraManager : MonoBehaviour
{
    public CCamera01 camera1;
    public CCamera01 camera2;
    public LookatTarget camera3;
    public TargetFieldOfView camera3_tfv;
    public Camera camera4;
    public Camera camera5;



    public void AssignCameraTarget(MBike bike)
    {

        this.gameObject.SetActive(true);

        MBike selectedBike = bike;
        // The child is found by the exact name "EyePosition"; camera3 and camera3_tfv both track
        // this transform rather than the bike root.
        Transform eyePosition = selectedBike.transform.Find("EyePosition");


        // for fixed rear camera
        camera1.SetTarget(selectedBike);


        // for fixed upper camera
        camera2.SetTarget(selectedBike);


        // for fixed free rotate camera
        camera3.SetTarget(eyePosition);
        camera3_tfv.SetTarget(eyePosition);

        this.gameObject.SetActive(true);
    }


    /// <summary>
    /// Every camera is switched off first, so only the selected one remains active. For example, i
    /// = 3 leaves only camera3 on. Case 0, and any value outside 0 to 5, leaves all five off.
    /// </summary>
    public void ChangeCamera(int i)
    {
        camera1.gameObject.SetActive(false);
        camera2.gameObject.SetActive(false);
        camera3.gameObject.SetActive(false);
        camera4.gameObject.SetActive(false);
        camera5.gameObject.SetActive(false);

        switch (i)
        {
            case 0:
                break;
            case 1:
                camera1.gameObject.SetActive(true);
                break;
            case 2:
                camera2.gameObject.SetActive(true);
                break;
            case 3:
                camera3.gameObject.SetActive(true);
                break;
            case 4:
                camera4.gameObject.SetActive(true);
                break;
            case 5:
                camera5.gameObject.SetActive(true);
                break;
        }
    }
}
