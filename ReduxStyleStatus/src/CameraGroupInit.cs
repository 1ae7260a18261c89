/*
 * Chooses between a CCameraManager and a group of four cameras, and keeps the group aimed at the
 * focus bike. Awake deactivates any assigned manager and clears the field. With no manager, Start
 * runs SnapCamera, and the group then follows AssignCameraTarget.
 */
using UnityEngine;
using System.Collections;

public class CameraGroupInit : MonoBehaviour {
    public SmoothMovingCamera iCrig;
    public InertiaCameraSwitcher iCSwitch;
    public FixedUpperCamera fixC;
    public FirstPersonCamera personCamera;

    public CCameraManager cCameraMan;

    void Awake()
    {
        if(cCameraMan!=null)
        {
            cCameraMan.gameObject.SetActive(false);
        }
        cCameraMan=null;
    }

	void Start () {
        if(cCameraMan!=null)
        {
            iCrig.gameObject.SetActive(false);
            iCSwitch.gameObject.SetActive(false);
            fixC.gameObject.SetActive(false);
            personCamera.gameObject.SetActive(false);
            cCameraMan.gameObject.SetActive(true);
        }
        else
        {
            StartCoroutine("SnapCamera");
        }
	}

    /// <summary>
    /// Runs for the component's lifetime. Once a second it waits until BikeManager and a focus
    /// player exist, and it retargets only when the rig is more than 50 units away.
    /// </summary>
    IEnumerator SnapCamera()
    {
        while(true)
        {
            yield return new WaitForSeconds(1f);
            if(BikeManager.manager==null){
                continue;
            }
            var focus = BikeManager.manager.GetFocusPlayer();
            if(focus == null){
                continue;
            }
            if(Vector3.Distance(iCrig.transform.position,focus.transform.position) > 50f)
            {
                AssignCameraTarget(focus);
            }
        }
    }

    public void AssignCameraTarget(MBike bike)
    {
        if(cCameraMan!=null)
        {
            cCameraMan.AssignCameraTarget(bike);
            return;
        }
        // The bike needs children named EyePosition and EyeCameraPos. If either is missing, Find
        // yields null and that null is passed on unchecked.
        Transform eyePos = bike.transform.Find("EyePosition");
        iCrig.SetTarget(bike.transform);
        iCSwitch.SetTarget(eyePos,bike);
        fixC.SetTarget(eyePos);

        gameObject.SetActive(true);

        personCamera.targetPt = bike.transform.Find("EyeCameraPos");
    }

	
}
