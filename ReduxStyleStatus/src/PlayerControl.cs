/*
 * Shows the user's bike model on a screen and lets the user spin it by dragging. Start picks a
 * model from normalBikeArr by the user's sex and stores it in the static player. Update polls
 * until the user's equipment includes "bicycle", then AddModel dresses and reveals that model
 * once. Drag events rotate showControllerPlayer around the vertical axis by the horizontal pointer
 * movement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class PlayerControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler
{
    /// <summary>
    /// Indexed by userInfo.sex, so it needs one entry for each sex value.
    /// </summary>
    public MBikeStyle[] normalBikeArr;
    /// <summary>
    /// Static, so one model is shared by every instance, and the last Start to run sets it.
    /// </summary>
    public static MBikeStyle player;

    public GameObject showControllerPlayer;
    private bool isTouch;
    private bool isInit;

    private Vector2 originPosition;
    /// <summary>
    /// Set after the first AddModel so the model is set up only once.
    /// </summary>
    private bool showPlayer;//是否展示用户模型

    void Start()
    {
        player = normalBikeArr[GameController.manager.userInfo.sex];
    }
    
    void Update () {
        if (!showPlayer)
        {
            // Checked every frame until the equipment data holds a "bicycle" key.
            if (GameController.manager.userInfo.equipmentDict.ContainsKey("bicycle"))
            {                
                AddModel();
                showPlayer = true;
            }
        }
    }

    /// <summary>
    /// 用户初始换装（自行车、头发、衣服）
    /// </summary>
    public void ChangeEQ(sync_messages.UserInfo userinfo)
    {
        player.ChangeBikes(userinfo);
        player.ChangeDress(userinfo, false);
    }

    public void AddModel()
    {
        if (player == null)
        {
            return;
        }
        // The name tag and tail object are hidden, and the model is moved to the "IndexPlayer"
        // layer.
        player.GetComponent<MBike>().userInfo = GameController.manager.userInfo;
        player.GetComponent<MBike>().tail_obj.gameObject.SetActive(false);
        player.GetComponent<MBike>().theNameTag.gameObject.SetActive(false);
        player.selfBike.style = player;
        ChangeEQ(GameController.manager.userInfo);
        BikeManager.ChangeLayerRecursively(player.transform, "IndexPlayer", true);
        player.gameObject.SetActiveFast(true);
        // This object is what the rotate and drag handlers turn.
        showControllerPlayer = player.gameObject;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isTouch = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isTouch = false;
    }

    public void PlayerRotate()
    {
        if (isTouch && isInit)
        {
            if (!ClickIsOverUI.Instance.IsPointerOverUIObject(Input.GetTouch(0).position) && Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                Vector2 touchDeltaPosition = touch.deltaPosition;
                // Rotates 0.6 degrees per pixel of horizontal touch movement about the down axis;
                // a 10-pixel swipe turns it 6 degrees.
                showControllerPlayer.transform.Rotate(Vector3.down * touchDeltaPosition.x * 0.6f);
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            list = GraphicRaycaster(Input.mousePosition);
        }
    }

    List<RaycastResult> list = new List<RaycastResult>();

    /// <summary>
    /// List<RaycastResult> reslut list 当前事件系统中的射线投射器
    /// </summary>
    List<RaycastResult> GraphicRaycaster(Vector2 pos)
    {
        // Raycasts only against the graphics handled by gra, at the given screen position.
        PointerEventData eventData = new PointerEventData(_mEventSystem);
        eventData.position = pos;
        List<RaycastResult> reslut = new List<RaycastResult>();
        gra.Raycast(eventData, reslut);
        return reslut;
    }

    public EventSystem _mEventSystem;
    public GraphicRaycaster gra;

    public void OnBeginDrag(PointerEventData eventData)
    {
        originPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The angle in degrees equals the pixel change since the last drag event; moving from x
        // 100 to x 112 turns 12 degrees about the down axis.
        showControllerPlayer.transform.Rotate(Vector3.down * (eventData.position.x - originPosition.x));
        // Resetting the origin makes each event use only the latest movement.
        originPosition = eventData.position;
    }
}
