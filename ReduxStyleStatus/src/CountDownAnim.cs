/*
 * Plays one countdown tick: it shows the number, plays the sound and fills the image linearly from
 * 0 to 1 over one second. While a tick is running, further Show calls are ignored through isShow.
 * When tick 1 ends, the object is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Utils;

public class CountDownAnim : MonoBehaviour
{
    public Text timeText1;
    private int number;
    private bool isShow;
    public Image timeReduceImage;
    public AudioSource audioSource;

    public void Show(int _number)
    {
        if (isShow) return;
        // A value of zero or less hides the object at once and plays nothing.
        if (_number <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        isShow = true;
        gameObject.SetActiveFast(true);

        audioSource.Play();

        number = _number;
        timeText1.text = (_number.ToString("0"));
        timeReduceImage.fillAmount = 0;

        var tempU = DOTween.To(() => timeReduceImage.fillAmount,
              x => timeReduceImage.fillAmount = x,
              1,
              1);
        tempU.SetEase(Ease.Linear);
        tempU.OnComplete(() =>
        {
            // After tick 1 finishes, the object is hidden and isShow stays set. After any other
            // tick, isShow is cleared so the next Show call can run.
            if (number == 1)
                gameObject.SetActive(false);
            else
                isShow = false;
        });
        // The tween is paused and then played forward so playback starts from a known state.
        tempU.Pause();
        tempU.PlayForward();
    }
}
