/*
 * Shows the local player's equipped bike in a preview and lets the user orbit the camera around it
 * by dragging horizontally. Start builds a display-only bike, equips it from the player's profile,
 * and places the camera at the starting angle. While the pointer is held, Update maps horizontal
 * drag distance to a target angle and rotates the camera by only the change since the last frame.
 */
using sync_messages;
using UnityEngine;
using UnityEngine.EventSystems;

public class RolePlayerControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public MBikeStyle prefab;
    public MBikeStyle bike;
    
    public Vector3 eysPosOffset = new Vector3(0.0f, 1.0f, 0.0f);
    public float angle = 0.0f;
    /// <summary>
    /// The angle already applied to the camera, so RotateAround receives only the difference to
    /// angle.
    /// </summary>
    float rotated_angle = 0.0f;
    public float ratio = 1.0f;
    public Camera theCamera;
    public float rotateY = 0.0f;
    bool isHold = false;

    Vector2 startPos;
    /// <summary>
    /// The value of angle when the drag began; each drag offset is added to it.
    /// </summary>
    float initAngleOfCamera = 0.0f;
    void Start()
    {
        this.bike = GameObject.Instantiate<MBikeStyle>(prefab);
        this.bike.GetComponent<MBike>().enabled = false;
        this.bike.GetComponent<FixRouteControl>().enabled = false;
        AudioSource[] source = this.bike.GetComponents<AudioSource>();
        foreach (var item in source)
        {
            item.enabled = false;
        }
        this.bike.GetComponent<BikeCollisionStatus>().enabled = false;
        this.bike.GetComponent<MBike>().userInfo = GameController.manager.userInfo;
        this.bike.transform.position = new Vector3(0.0f, 0.0f, 0.42f);
        this.bike.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        this.bike.selfBike.style = this.bike;
        ChangeEQ(GameController.manager.userInfo);
        this.bike.DisableWinClothUpdate();

        // The bike's first child is the pivot point and up axis for orbiting.
        Transform bike = this.bike.transform.GetChild(0);
        // For example, angle 30 with rotated_angle 0 turns the camera 30 degrees, and
        // rotated_angle then becomes 30, so the next frame turns nothing.
        theCamera.transform.RotateAround(bike.position, bike.up, angle - rotated_angle);
        theCamera.transform.LookAt(bike.position + eysPosOffset);
        // rotateY turns the camera after LookAt, so the bike appears off-centre by that yaw.
        theCamera.transform.Rotate(0.0f, rotateY, 0.0f);
        rotated_angle = angle;
    }

    public void ChangeEQ(UserInfo userinfo)
    {
        var frameInfo = userinfo.equipmentDict["frame"];
        var wheelGroupInfo = userinfo.equipmentDict["wheelGroup"];
        var helmetInfo = userinfo.equipmentDict["helmet"];
        var glassesInfo = userinfo.equipmentDict["glasses"];
        var gloveInfo = userinfo.equipmentDict["glove"];
        var shoesInfo = userinfo.equipmentDict["shoes"];
        var jerseysInfo = userinfo.equipmentDict["jerseys"];
        if (userinfo.sex == 0)
            this.bike.ChangeBikeModel(
                0,
                frameInfo.eid, wheelGroupInfo.eid, helmetInfo.eid, glassesInfo.eid, gloveInfo.eid, shoesInfo.eid, jerseysInfo.eid,
                frameInfo.rid, wheelGroupInfo.rid, helmetInfo.rid, glassesInfo.rid, gloveInfo.rid, shoesInfo.rid, jerseysInfo.rid);
        else
            this.bike.ChangeBikeModel(
                1,
                frameInfo.eid, wheelGroupInfo.eid, helmetInfo.eid, glassesInfo.eid, gloveInfo.eid, shoesInfo.eid, jerseysInfo.eid,
                frameInfo.rid, wheelGroupInfo.rid, helmetInfo.rid, glassesInfo.rid, gloveInfo.rid, shoesInfo.rid, jerseysInfo.rid);
    }

    void Update()
    {
        if(isHold)
        {
            float diff = Input.mousePosition.x - startPos.x;
            if (!Mathf.Approximately(0.0f, diff))
            {
                // For example, with ratio 0.5 and a 100 pixel drag right from a start angle of 10,
                // angle becomes 60. A zero offset keeps the last angle instead of resetting it.
                angle = initAngleOfCamera + diff * ratio;
            }
            Transform bike = this.bike.transform.GetChild(0);
            theCamera.transform.RotateAround(bike.position, bike.up, angle - rotated_angle);
            theCamera.transform.LookAt(bike.position + eysPosOffset);
            theCamera.transform.Rotate(0.0f, rotateY, 0.0f);
            rotated_angle = angle;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isHold = true;
        // Records where the drag began and the angle at that moment, so the drag is measured
        // relative to them.
        startPos = eventData.position;
        initAngleOfCamera = angle;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isHold = false;
    }
}
