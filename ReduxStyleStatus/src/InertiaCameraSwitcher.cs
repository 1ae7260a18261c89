/*
 * Eases a camera rig toward a back, side or front pivot and turns it toward a target with yaw
 * only. Field of view grows with the bike's speed. While the bike is stopped, the front pivot
 * swaps to an alternate position. Start must run first, because it sets the back pivot and takes
 * the first child as the camera object.
 */
using DG.Tweening;
using UnityEngine;


public class InertiaCameraSwitcher : MonoBehaviour
{
    

	public Transform target;
    public MBike bike;
    

	public bool smoothRotation = true;
	public float rotationDamping = 10;
    public Camera cameraMain;
    public float minZ ;
    public float maxZ ;
    public float minSpeed ;
    public float maxSpeed ;
    public Transform backPivot;
    public Transform sidePivot;
    public Transform frontPivot;
    public bool frontPivotFar = true;
    public Vector3 frontPivotAnotherVec;
    public float smoothTime = 1f;

    public InertiaPos pos = InertiaPos.B;
    private GameObject handledCamera;

    private Transform targetPivot;
	void Start(){
        targetPivot = backPivot;
        handledCamera = transform.GetChild(0).gameObject;

    }

	/// <summary>
	/// This is not a Unity message name, so it runs only when another component calls it.
	/// </summary>
	public void __LateUpdate(){
		if(!target)return;
		 transform.localPosition = Vector3.Lerp(transform.localPosition , targetPivot.localPosition , smoothTime * Time.deltaTime);
		if(smoothRotation){
			Quaternion fixRotation = Quaternion.LookRotation(target.position - transform.position , target.up);
			// Keeping only the yaw stops the camera from pitching or rolling with the target.
			fixRotation = Quaternion.Euler(0 ,fixRotation.eulerAngles.y ,0);
                transform.rotation = fixRotation;
        }else{
			transform.LookAt(target , target.up); 
		}
        if (bike == null) return;

        var speed = bike.Speed;
        // Lerp clamps t to 0–1. With minSpeed 0 and maxSpeed 10, speed 5 gives the midpoint
        // between minZ and maxZ.
        float fieldOfView = Mathf.Lerp(minZ, maxZ, (speed - minSpeed) / maxSpeed);
        cameraMain.fieldOfView = fieldOfView;
        // The frontPivotFar flag makes each swap happen only once per change between stopped and
        // moving.
        if (speed <= 0 && frontPivotFar)
        {
            Vector3 tmp = frontPivot.localPosition;
            frontPivot.localPosition = frontPivotAnotherVec;
            frontPivotAnotherVec = tmp;
            frontPivotFar = false;
        } else if (speed > 0 && !frontPivotFar){
            Vector3 tmp = frontPivot.localPosition;
            frontPivot.localPosition = frontPivotAnotherVec;
            frontPivotAnotherVec = tmp;
            frontPivotFar = true;
        }
    }

    /// <summary>
    /// Each Activate method jumps straight to its pivot only from certain prior positions; other
    /// switches ease in __LateUpdate.
    /// </summary>
    public void ActivateSide()
    {
        targetPivot = sidePivot;
        if(pos == InertiaPos.None){
            transform.localPosition = targetPivot.localPosition;
            transform.LookAt(target, target.up);
        }
        pos = InertiaPos.S;
    }
    public void ActivateBack()
    {
        targetPivot = backPivot;
        if (pos == InertiaPos.S|| pos == InertiaPos.None)
        {
            transform.localPosition = targetPivot.localPosition;
            transform.LookAt(target, target.up);
        }
        pos = InertiaPos.B;
    }

    public void ActivateFront()
    {
        targetPivot = frontPivot;
        if (pos == InertiaPos.B|| pos == InertiaPos.None)
        {
            transform.localPosition = targetPivot.localPosition;
            transform.LookAt(target, target.up);
            
        }
        pos = InertiaPos.F;
    }

    public void DeactiveCam(){
        pos = InertiaPos.None;
        handledCamera.SetActive(false);
    }
    /// <summary>
    /// idx 0, 1 and 2 select back, side and front; -1 hides the camera; any other value is ignored.
    /// </summary>
    public void ActiveCam( int idx){
        switch(idx){
            case 0:
                handledCamera.SetActive(true);
                ActivateBack();
                break;
            case 1:
                handledCamera.SetActive(true);
                ActivateSide();
                break;
            case 2:
                handledCamera.SetActive(true);
                ActivateFront();
                break;
            case -1:
                DeactiveCam();
                break;
            default:
                break;
        }
    }

    public void SetTarget(Transform t, MBike b)
    {
        this.target = t;
        this.bike = b;
        transform.LookAt(target , target.up);
    }
}
