/*
 * Toast that fades a message in, holds it, then fades it out and deactivates itself. Update moves
 * the CanvasGroup alpha toward 1 or 0 with Lerp at Time.deltaTime * smoothing. The one-second
 * countdown runs only while the toast is shown, including during the fade-in.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoShowAlert : MonoBehaviour
{
    public Text showText;
    public float timer = 0f;

    private bool isHide = true;  //用来判断处于打开还是关闭状态
    public float smoothing = 4f; //值越大，速度越快
    public CanvasGroup cg;

    public void ShowWithText(string text)
    {
        showText.text = text;
        this.gameObject.SetActive(true);
        timer = 1f;
        ShowSelf();
    }

    void Update()
    {

        if(!isHide){
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                HideSelf();
            }
        }


        if (isHide)
        {
            cg.alpha = Mathf.Lerp(cg.alpha, 0.0f, Time.deltaTime * smoothing);
            // Lerp toward 0 never quite reaches it, so the object switches off once alpha falls
            // below 0.05.
            if (cg.alpha < 0.05f)
            {
                this.gameObject.SetActive(false);
            }
        }
        else
        {
            cg.alpha = Mathf.Lerp(cg.alpha, 1.0f, Time.deltaTime * smoothing);
        }
    }

    //打开提示框
    public void ShowSelf()
    {
        isHide = false;
    }

    //关闭提示框
    public void HideSelf()
    {
        isHide = true;
    }

}
