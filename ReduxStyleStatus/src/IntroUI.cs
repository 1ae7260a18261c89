/*
 * Plays an intro video once per app run, unless the user already owns "bicycle" equipment. The
 * clip is chosen by language, and stats are sent on start and on finish or skip. Update polls
 * CheckPlaying, which closes the video once it has started and then stopped, and fades the video
 * out over 0.2 seconds. Meanwhile an after-video image is read from cache or downloaded from
 * `afterVideoUrl`. The CanvasScaler match is also adjusted to the screen shape.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.IO;
using Utils;
using Utils.Cache;

public class IntroUI : MonoBehaviour 
{
    public static string afterVideoUrl = "";
    /// <summary>
    /// Static, so it survives scene reloads; it is set before the equipment check, so a hidden
    /// intro is not shown again later.
    /// </summary>
    public static bool alreadyShowed = false;
    public Image adImage;
    public Image startupWhiteBG;
    public VideoPlayer videoPlayer;
    public VideoClip[] clips;
    bool videoStarted;
    bool videoClosed;
    bool skiped;
    public Button skipBtn;
    public Button closeBtn;
    public Button saveBtn;
    public CanvasScaler scalar;

	private void PlayerVideo()
    {
        if(I18N.manager.currentLang == "zh-cn" || I18N.manager.currentLang == "zh-tw")
        {
            videoPlayer.clip = clips[0];
        }
        else
        {
            videoPlayer.clip = clips[1];
        }
        videoPlayer.Play();
        StatisticsHelper.Instance().SendStats(StatisticsHelper.IntroVideoKey, StatisticsHelper.IntroVideoEventStart);
    }

    void CheckPlaying()
    {
        //if does not play, close the video
        if (!videoStarted && (videoPlayer.isPlaying || skiped))
        {
            videoStarted = true;
        }
        // `videoClosed` makes StopPlayVideo run at most once.
        if (videoStarted && !videoClosed && !videoPlayer.isPlaying)
        {
            StopPlayVideo();
        }
    }

    private void StopPlayVideo()
    {
        if (!skiped)
        {
            StatisticsHelper.Instance().SendStats(StatisticsHelper.IntroVideoKey, StatisticsHelper.IntroVideoEventFinish);
        }
        else
        {
            StatisticsHelper.Instance().SendStats(StatisticsHelper.IntroVideoKey, StatisticsHelper.IntroVideoEventSkip);
        }

        videoClosed = true;
        startupWhiteBG.gameObject.SetActive(false);
        skipBtn.gameObject.SetActive(false);
        videoPlayer.Stop();
        videoPlayer.GetComponent<RawImage>().DOColor(new Color(1, 1, 1, 0), 0.2f).OnComplete(() =>
        {
            videoPlayer.gameObject.SetActive(false);
        });
    }

    void InitAdImage()
    {
        if(afterVideoUrl == "")
        {
            return;
        }
        var fileName = Path.GetFileName(afterVideoUrl);
        var ext = Path.GetExtension(fileName);
        //first read cache
        if (!Cache.GetImageFromCache(ext, "introAfterVideo", fileName, OnReadImageBytes))
        {
            StartCoroutine(Util.DownloadImageAsBytes(afterVideoUrl, (bs) =>
            {
                Cache.SaveImageCache(ext, "introAfterVideo", fileName, bs);
                OnReadImageBytes(bs);
            }));
        }
    }
    bool OnReadImageBytes(byte[] bs)
    {
        try
        {
            // Rejects null data or data under 512 bytes.
            if (bs == null || bs.Length < 512)
            {
                return false;
            }
            // The 1×1 size is replaced by LoadImage with the decoded image's size.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            tex.LoadImage(bs);
            tex.wrapMode = TextureWrapMode.Clamp;
            Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            adImage.sprite = s;
            return true;
        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }
    }
	// Use this for initialization
	void Start () 
    {
        if (alreadyShowed)
        {
            Debug.Log("SHOWED ..... SO CLOSESELF!!!!!");
            gameObject.SetActive(false);
            return;
        }
        alreadyShowed = true;

        if(GameController.manager != null && GameController.manager.userInfo.equipmentDict.ContainsKey("bicycle"))
        {
            gameObject.SetActive(false);
            return;
        }

        InitAdImage();
        skipBtn.onClick.AddListener(() =>
        {
            skiped = true;
            videoPlayer.Stop();
        });
        closeBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        PlayerVideo();
	}
	
	// Update is called once per frame
	void Update () 
    {
        CheckPlaying();

        //adjust for resolution
        var standRatio = 1.7777f;
        var ratio = Screen.width * 1f / Screen.height;
        // 1.7777 is about 16:9. A 2340×1080 screen gives 2.17, so the scaler matches height;
        // narrower screens match width.
        if (ratio > standRatio)
        {
            scalar.matchWidthOrHeight = 1;
        }
        else
        {
            scalar.matchWidthOrHeight = 0;
        }
    }
}
