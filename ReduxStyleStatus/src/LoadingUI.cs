/*
 * Shows a loading overlay with a message and can hide it after a delay through a coroutine. The
 * show flag turns repeated ShowWithText calls into no-ops until Hide or the timer clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : MonoBehaviour {

    public Text showText;

    bool show;

    Coroutine hideCor;

    /// <summary>
    /// 带文本显示
    /// </summary>
    /// <param name="t">文本</param>
    /// <param name="time">时间，0保持一直显示</param>
    public void ShowWithText(string t, float time = 0) {

        if (show) {
            return;
        }

        show = true;

        showText.text = t;
        gameObject.SetActive(true);

        // Any pending hide timer is stopped first, so only one coroutine can close the overlay.
        if (time != 0) {
            if(hideCor != null) {
                StopCoroutine(hideCor);
            }
            hideCor = StartCoroutine(HideLoadingUI(time));
        }
    }

    IEnumerator HideLoadingUI(float time) {
        yield return new WaitForSeconds(time);
        show = false;
        gameObject.SetActive(false);
    }

    public void Hide() {
        show = false;
        gameObject.SetActive(false);
    }

    public void SetText(string t) {
        showText.text = t;
    }
}
