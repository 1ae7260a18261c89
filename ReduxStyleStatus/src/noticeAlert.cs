/*
 * Notice dialog with a title, three content texts and one confirm button. ShowNoticeAlert fills
 * these in, scrolls back to the top and stores the confirm callback. Confirm runs the callback if
 * there is one, and closes the dialog only when isConfirmClose is true, so the caller can keep it
 * open. showCloseBtn swaps the bottom bar for a close button.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class NoticeAlert : MonoBehaviour {

    public Text titleText;
    public Text contentText_0, contentText_1, contentText_2;
    public Button confirmBtn;
    public bool isConfirmClose = true;
    public GameObject bottomObj;
    public Text confirmBtnText;

    public Util.NoneParamFunction successFun;

    public Button closeBtn;

    public ScrollRect scrollView;	
 

    void Start(){
        confirmBtn.onClick.AddListener(OnClickConfirm);
        closeBtn.onClick.AddListener(() => {
            this.gameObject.SetActive(false);
        });

    }

	/**
	 * _successFun 执行成功之后
	 */ 
    public void ShowNoticeAlert(string strTitle, string strContent_0, string strContent_1, string strContent_2, string strConfirmBtn, bool _isConfirmClose = true, Util.NoneParamFunction _successFun = null, Util.NoneParamFunction fail = null, bool showCloseBtn = false)
    {
        this.gameObject.SetActiveFast(true);
        // A value of 1 is the top of the scroll content, so each new notice starts unscrolled.
        scrollView.verticalNormalizedPosition = 1f;
        titleText.text = strTitle;
        contentText_0.text = strContent_0;
        contentText_1.text = strContent_1;
        contentText_2.text = strContent_2;
        confirmBtnText.text = strConfirmBtn;
        isConfirmClose = _isConfirmClose;
        successFun = _successFun;


        // Exactly one of closeBtn and bottomObj is visible.
        closeBtn.gameObject.SetActive(showCloseBtn);
        bottomObj.gameObject.SetActive(!showCloseBtn);

    }

	private void OnClickConfirm(){
        if(successFun != null)
        {
            successFun();
        }
        if (isConfirmClose)
		{
            this.gameObject.SetActiveFast(false);
		}
    }

    private void OnClickCancel()
	{
        this.gameObject.SetActiveFast(false);
    }

}
