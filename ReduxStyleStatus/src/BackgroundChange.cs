/*
 * Sets the background from a PNG cached at persistentDataPath/DownloadPic/<anchor>.png, falling
 * back to defaultSprite when the file is missing or cannot be read. Start applies the anchor set
 * in the inspector, and ChangeBgWithInfo can be called again later with another anchor.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundChange : MonoBehaviour {

    public Image background;
    public Sprite defaultSprite;
    public string anchor;

    void Start()
    {
        ChangeBgWithInfo(anchor);
    }

    public void ChangeBgWithInfo(string anchor)
    {
        // 判断是否有背景图
        string localInfoPath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.Combine("DownloadPic", anchor + ".png"));
        var toDownLoadFile = new System.IO.FileInfo(localInfoPath);
        if (toDownLoadFile.Exists)
        {
            try
            {
                byte[] arr = System.IO.File.ReadAllBytes(localInfoPath);
                Texture2D localtex = new Texture2D(1,1);
                // LoadImage resizes the 1x1 texture to the PNG's dimensions, so the sprite rect
                // below covers the whole image.
                localtex.LoadImage(arr);

                this.background.sprite = Sprite.Create(localtex, new Rect(0, 0, localtex.width , localtex.height ), new Vector2(0.5f, 0.5f));
            }
            catch
            {
                // Any exception while reading or decoding the file falls back to the default
                // sprite.
                background.sprite = defaultSprite;
            }
        }
        else
        {
            background.sprite = defaultSprite;

            try
            {
                System.IO.File.Delete(localInfoPath);
            }
            catch
            {

            }
        }
    }
}
