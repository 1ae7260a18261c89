/*
 * A selectable row in a match list for one ActivityRoom. setContent shows the room name and its
 * start time converted to local time. A click builds a 256×256 QR code sprite for the room's
 * activity address, then passes the room and sprite to matchDes and tells matchContainer which
 * room was clicked. ActivateSelf and DeactivateSelf switch the highlight background and text
 * colours.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using ANT;
using LitJson;
using UnityEngine.EventSystems;
using ZXing;


public class IndexMatchItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

    public Image backgroundImage;
    public Text nameText;
    public Text timeText;

    public ActivityRoom room;
    public MatchDes matchDes;
    public MatchContainer matchContainer;
    public bool isSelected;

    /// <summary>
    /// Dark text for the selected row and light grey for the rest.
    /// </summary>
    Color actTextColor = Utils.Util.ColorFromString("#1e160c");
    Color norTextColor = Utils.Util.ColorFromString("#c8c8c8");

    void Awake() {
    }

    public void setContent(ActivityRoom r) {
        room = r;
        nameText.text = room.name;

        long rstart = room.rstart;
        long server = NetworkInfo.server_time;
        long local = NetworkInfo.local_time;
        // Shifts the server-clock start time by the gap between the local and server clocks; e.g.
        // rstart 1,000,000, server 900,000 and local 905,000 give 1,005,000 ms.
        long localtime_int = rstart - server + local;
        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Milliseconds become whole seconds since the Unix epoch, so 1,005,000 ms is 1005 s and
        // any leftover milliseconds are dropped.
        dt = dt.AddSeconds(localtime_int / 1000);
        DateTime dt_2 = dt.ToLocalTime();
        timeText.text = dt_2.ToString("M-d HH:mm");
    }

    public void OnPointerEnter(PointerEventData data) {
        if (!isSelected) {
        }
    }

    public void OnPointerExit(PointerEventData data) {
        if (!isSelected) {
            ResetColor();
        }
    }

    public void ResetColor() {
    }

    /// <summary>
    /// init suppresses the click sound, so a selection made in code stays silent.
    /// </summary>
    public void ActivateSelf(bool init=false) {
        this.isSelected = true;
        backgroundImage.enabled = true;
        nameText.color = actTextColor;
        timeText.color = actTextColor;
        if (!init)
            StaticSoundMan.manager.ClickSFX();
               
    }

    public void DeactivateSelf() {
        this.isSelected = false;
        backgroundImage.enabled = false;
        nameText.color = norTextColor;
        timeText.color = norTextColor;
    }

    public void ClickSelf(bool init = false) {
        // Clicking the room that matchDes already shows does nothing, so no QR code is rebuilt.
        if (matchDes.room != null && room.rid == matchDes.room.rid) {
            return;
        }

        // The room id is appended to a fixed base address to form the QR content.
        string target = "http://wx.activity-host.example/activity/";
        target += room.rid.ToString();
        int size = 256;

        Sprite qrCodeSprite = null;
        try {
            BarcodeWriter barcodeWriter = new BarcodeWriter {Format = BarcodeFormat.QR_CODE,Options = new ZXing.QrCode.QrCodeEncodingOptions
            {               
                Height = size,
                Width = size,
                //容错率等级
                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                //边框距 
                Margin = 0,
            }};

            // SetPixels32 needs width × height colours, which is 65,536 for 256 × 256, so the
            // texture size must match the encoder options.
            Texture2D t2d = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color32[] c32 = barcodeWriter.Write(target);
            t2d.SetPixels32(c32);
            t2d.Apply();
            Rect rect = new Rect(0, 0, size, size);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            qrCodeSprite = Sprite.Create(t2d, rect, pivot);

        }
        catch (System.Exception e) {
            // If encoding fails the error is only logged, and matchDes.Show still runs with a null
            // sprite.
            Debug.Log(e.ToString());
        }

        matchDes.Show(room, qrCodeSprite);
        // init is passed on to the container so it knows whether the click came from a user.
        matchContainer.ClickItem(room, init);
    }

    public void OnPointerClick(PointerEventData data) {
        ClickSelf();
    }
}
