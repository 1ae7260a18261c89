/*
 * Shows an alert by setting the animator's show parameter: 0 at start, 1 when shown, -1 when
 * hidden. While shown, it counts down from sixty seconds and writes the rounded remaining time
 * into closeText every frame. Reaching zero or pressing closeBtn calls Hide, which stops the
 * countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyHeartDeviceAlert : MonoBehaviour
{
    private bool stopUpdate = true;
    private float time;

    public Text closeText;

    public Button closeBtn;
    public Button showDetailBtn;

    public Animator anim;

    void Start()
    {
        anim.SetInteger("show", 0);
        closeBtn.onClick.AddListener(() => { Hide(); });
        showDetailBtn.onClick.AddListener(() => { Application.OpenURL(Utils.Util.heartBuyUrl); });
    }

    public void Show()
    {
        anim.SetInteger("show", 1);
        time = 60;

        // Format "0" rounds, so 59.6 seconds left shows as 60.
        closeText.text = string.Format(I18N.manager.GetText("BLS_801"), time.ToString("0"));

        stopUpdate = false;
    }

    public void Hide()
    {
        stopUpdate = true;
        anim.SetInteger("show", -1);
    }

    private void Update()
    {
        if (stopUpdate) return;

        time -= Time.deltaTime;
        if (time <= 0)
        {
            Hide();

            return;
        }

        closeText.text = string.Format(I18N.manager.GetText("BLS_801"), time.ToString("0"));
    }
}
