/*
 * Drives a device-status button. The pointer handlers set a hover flag or open the home page's
 * device selection, and Update picks the sprite each frame from the hover flag and device
 * availability. Start looks up the child Animator and the HomePageReducer and watches the
 * reducer's status; clicks do nothing if the reducer was not found. With a device available and no
 * hover, the sprite steps through actSps every half second. Without a device, it shows disableSp
 * and lets the animator run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ReduxStyleStatus;
using DeviceMgrPlugin;

public class DeviceStatusComponent : UIComponent, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{

    /// <summary>
    /// When true, the pointer handlers return at once, but ClickSelf can still be called directly.
    /// </summary>
    public bool disableInteractive = false;
    private HomePageReducer homePageReducer;
    public Image actImg;
    public Sprite[] actSps;
    public Sprite disableSp;
    public Sprite[] hoverSps;
    public int current;
    public bool isHover = false;
    Animator anim;
    float time = 0f;
    Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (disableInteractive)
            return;
        isHover = false;
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (disableInteractive)
            return;
        isHover = true;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData){
        if (disableInteractive)
            return;
        ClickSelf();
    }

    public void ClickSelf(){
        // Opens device selection only if the reducer exists and the selection isn't already
        // showing.
        if (homePageReducer != null && !homePageReducer.GetCurrentStatus().showDeviceSelect) {
            homePageReducer.ShowSelectDevice ();
        }
    }

    void Start()
    {
        anim = GetComponentInChildren<Animator>();
        homePageReducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<HomePageReducer>();
        if (homePageReducer != null) {
            this.WatchForStatus(homePageReducer.GetCurrentStatus());
        }
    }

    void Update()
    {
        if (isHover)
        {
            if (BLEBridge.deviceMan.DeviceAvailable)
            {
                actImg.sprite = hoverSps[0];
            }
            else
            {
                actImg.sprite = hoverSps[1];
            }

            // Hover stops the animator and restores the opaque white tint before the hover sprite
            // shows.
            anim.enabled = false;
            actImg.color = color;
        }
        else
        {
            if (BLEBridge.deviceMan.DeviceAvailable)
            {
                anim.enabled = false;
                actImg.color = color;

                // Subtracting 0.5 instead of zeroing keeps the leftover time: at 0.52 the timer
                // drops to 0.02. The modulo then wraps current back to 0 after the last sprite.
                time += Time.deltaTime;
                if (time > 0.5f)
                {
                    time -= 0.5f;

                    current++;
                    current %= actSps.Length;
                }

                actImg.sprite = actSps[current];
            }
            else
            {
                actImg.sprite = disableSp;

                if (!anim.enabled)
                {
                    anim.enabled = true;
                }
            }
        }
    }
}
