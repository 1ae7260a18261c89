/*
 * Runs a countdown from a given number down to 1 by alternating two Text elements, so one text is
 * settling while the other takes the next number. Show builds four paused, reusable tweens: for
 * each text, one scales it to 1 and one moves its color to normalColor over scaleTime. It then
 * starts the first text. When a scale tween completes, it starts a coroutine that fades its own
 * text back and hands the next number to the other text. Once number has reached 1, the GameObject
 * is deactivated instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class CountDownCartoon : MonoBehaviour
{
    public UnityEngine.UI.Text timeText1;
    public UnityEngine.UI.Text timeText2;

    Tween scaleTween1;
    Tween alphaTween1;

    Tween scaleTween2;
    Tween alphaTween2;

    UnityEngine.UI.Text tempText;

    public Color32 normalColor, hideColor;

    float scaleTime = 0.5f;
    int number;
    bool isShow;

    public void Show(int _number)
    {
        // isShow is set once and never cleared here, so later Show calls are ignored.
        if (isShow)
            return;
        isShow = true;
        number = _number;
        timeText1.text = "" + number;
        timeText2.text = "" + number;
        scaleTween1 = DOTween.To(() => { return timeText1.transform.localScale; }, x => { timeText1.transform.localScale = x; }, new Vector3(1f, 1f, 1f), scaleTime);
        scaleTween1.Pause<Tween>();
        scaleTween1.SetEase<Tween>(Ease.Linear);
        // Auto-kill is off so the same tween can be restarted for every number rather than
        // rebuilt.
        scaleTween1.SetAutoKill<Tween>(false);
        scaleTween1.OnComplete(scaleTween1Finish);

        scaleTween2 = DOTween.To(() => { return timeText2.transform.localScale; }, x => { timeText2.transform.localScale = x; }, new Vector3(1f, 1f, 1f), scaleTime);
        scaleTween2.Pause<Tween>();
        scaleTween2.SetEase<Tween>(Ease.Linear);
        scaleTween2.SetAutoKill<Tween>(false);
        scaleTween2.OnComplete(scaleTween2Finish);

        alphaTween1 = DOTween.To(() => { return timeText1.color; }, x => { timeText1.color = x; }, normalColor, scaleTime);
        alphaTween1.Pause<Tween>();
        alphaTween1.SetEase<Tween>(Ease.Linear);
        alphaTween1.SetAutoKill<Tween>(false);

        alphaTween2 = DOTween.To(() => { return timeText2.color; }, x => { timeText2.color = x; }, normalColor, scaleTime);
        alphaTween2.Pause<Tween>();
        alphaTween2.SetEase<Tween>(Ease.Linear);
        alphaTween2.SetAutoKill<Tween>(false);
        scaleTween1.PlayForward();
        alphaTween1.PlayForward();
    }

    void scaleTween1Finish()
    {
        StartCoroutine(Tween1Coroutine());
    }

    IEnumerator Tween1Coroutine()
    {
        // This waits out the rest of one second, so each number stays about 1 s: 0.5 s of scaling
        // plus 0.5 s of waiting. Show(3) shows 3, then 2 after 1 s and 1 after 2 s, and
        // deactivates after 3 s.
        yield return new WaitForSeconds(1f - scaleTime);
        alphaTween1.PlayBackwards();
        if (number > 1) {
            number--;
            timeText2.transform.localScale = new Vector3(5f, 5f, 5f);
            timeText2.text = "" + number;
            scaleTween2.Restart(true);
            alphaTween2.Restart(true);
            scaleTween2.PlayForward();
            alphaTween2.PlayForward();
        } else {
            this.gameObject.SetActive(false);
        }
    }

    void scaleTween2Finish()
    {
        StartCoroutine(Tween2Coroutine());
    }
    IEnumerator Tween2Coroutine()
    {
        yield return new WaitForSeconds(1f - scaleTime);
        alphaTween2.PlayBackwards();
        if (number > 1) {
            number--;
            timeText1.transform.localScale = new Vector3(5f, 5f, 5f);
            timeText1.text = "" + number;
            scaleTween1.Restart(true);
            alphaTween1.Restart(true);
            scaleTween1.PlayForward();
            alphaTween1.PlayForward();
        } else {
            this.gameObject.SetActive(false);
        }
    }
}
