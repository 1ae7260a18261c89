/*
 * Slides a text banner and its background in from opposite sides, holds it centred, then slides
 * both out, queueing texts that arrive while it is busy. Show builds four reusable tweens on its
 * first call. InFinish starts a hold that swaps queued texts in place before calling Hide, and
 * OutFinish parks both pieces off-screen and shows the next queued text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class MessageCartoon: MonoBehaviour {

	public Text showText;

	public Image bg;

	private Tween textInTween;

	private Tween textOutTween;

	private Tween bgInTween;

	private Tween bgOutTween;

	private float width;

	private bool isInit;

	private float scaleTime = 0.8f;

	private int time = 2;

	/// <summary>
	/// Static, so every instance shares this one queue.
	/// </summary>
	private static Queue messageQueue = new Queue();

	private bool isHiding;

	private bool isShowing;

	private bool isCenter;

	private bool isEndRacing;

	void Start () {

	}
	public void Show(string text,bool _isEndRacing)
	{
		if (!isInit) {

		// For example, a 1080-pixel-wide screen puts the exit targets and parking spots at -2160
		// and +2160.
		width = Screen.width *2;

		// DOTween.To fixes the target when the tween is built, so the current y is kept and only x
		// moves: to 0 on entry and to -width on exit.
		textInTween = DOTween.To(delegate { return showText.transform.localPosition; },

			delegate (Vector3 x) { showText.transform.localPosition = x; },

            new Vector3(0,showText.transform.localPosition.y,0),scaleTime);
		textInTween.Pause ();
		textInTween.SetEase (Ease.Linear);
		// Keeping the tweens alive lets Restart replay the same tweens for every later message.
		textInTween.SetAutoKill (false);
		textInTween.OnComplete (InFinish);

		textOutTween = DOTween.To(delegate { return showText.transform.localPosition; },

			delegate (Vector3 x) { showText.transform.localPosition = x; },

   		 new Vector3(-width, showText.transform.localPosition.y, 0),scaleTime);
		textOutTween.Pause ();
		textOutTween.SetEase (Ease.Linear);
		textOutTween.SetAutoKill (false);
		textOutTween.OnComplete (OutFinish);
		
		bgInTween = DOTween.To(delegate { return bg.transform.localPosition; },
			delegate(Vector3 x) { bg.transform.localPosition = x; },

			new Vector3(0f, bg.transform.localPosition.y, 0f), scaleTime);
		bgInTween.Pause ();
		bgInTween.SetEase (Ease.Linear);
		bgInTween.SetAutoKill (false);
		
		bgOutTween = DOTween.To(delegate { return bg.transform.localPosition; },
			delegate(Vector3 x) { bg.transform.localPosition = x; },
			new Vector3(width, bg.transform.localPosition.y, 0f), scaleTime);
		bgOutTween.Pause ();
		bgOutTween.SetEase (Ease.Linear);
		bgOutTween.SetAutoKill (false);

        bgOutTween.OnComplete (OutFinish);
        isInit = true;
    }

        if (isEndRacing) return;

		isEndRacing = _isEndRacing;
		Debug.Log ("Show !!!!!!");

        // The banner animates only when no phase is active; otherwise the text waits in the queue.
        if (! isShowing && !isHiding && ! isCenter) {
			Debug.Log ("Start !!!!!!");
			showText.text = text;
			textInTween.Restart(true);
            bgInTween.Restart(true);
            textInTween.PlayForward ();
			bgInTween.PlayForward ();
			isShowing = true;
		}
		else
		{
        	messageQueue.Enqueue(text);
		}
	}

	public void Hide()
	{
		textOutTween.Restart (true);
		bgOutTween.Restart (true);
		textOutTween.PlayForward ();
		bgOutTween.PlayForward ();
		isHiding = true;
        isCenter = false;
    }

	/// <summary>
	/// After an end-of-race message no countdown starts unless messages are queued (they replace it
	/// in turn), so the last banner stays centred until Hide is called.
	/// </summary>
	void InFinish()
	{
		isShowing = false;
		isCenter = true;
		if (! isEndRacing || messageQueue.Count > 0)
			StartCoroutine(StartCountDown ());
	}

	void OutFinish()
	{
		showText.transform.localPosition = new Vector2 (width, 0);
		bg.transform.localPosition = new Vector2 (-width, 0);
		isHiding = false;

		if (messageQueue.Count > 0) {
			string text = (string)messageQueue.Dequeue ();
			// The flag is cleared before calling Show because Show's early return would otherwise
			// drop the text; the saved value is then passed back in.
			bool endRacing = isEndRacing;
			isEndRacing = false;
			Show (text,endRacing);
		}
	}

	IEnumerator StartCountDown()
	{
		yield return new WaitForSeconds (time);

        // A waiting text replaces the centred one without sliding, and the hold restarts. With
        // nothing waiting, the banner leaves unless it is an end-of-race message.
        if (messageQueue.Count > 0 && !isHiding) {

            showText.text = (string)messageQueue.Dequeue();
            yield return StartCoroutine(StartCountDown());

        }
		else if (!isEndRacing)
			Hide();
	}


    void Update()
    {
        
    }

}
