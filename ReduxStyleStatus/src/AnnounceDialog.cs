/*
 * Fills a scrolling list with one AnnounceItem per announcement in
 * GameController.manager.csMsgMan.annos and shows the details of the selected one. InitContent
 * builds the list and selects the first item, whose SetActive calls back into OnItemSelected;
 * later clicks on items take the same path. OnItemSelected fills the title, publisher, time and
 * tag icons, and either shows the text at once or starts downloadImage, which makes the image the
 * scroll content once it arrives. lastSelectItem is the only selection state and is used to
 * unhighlight the previous item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnnounceDialog : MonoBehaviour
{
    public AnnounceItem prefab;
    public ScrollRect sc;
    public Transform parent;

    public Text titleT;
    public Text ContentT;
    public Image ContentImage;
    public Text publisherT;
    public Text timeT;

    public Image[] imgs;

    public Button close;

    public Text noAno;

    AnnounceItem lastSelectItem;


    /// <summary>
    /// Set only when at least one item was built, so an empty announcement list is tried again on
    /// every enable and again in Start.
    /// </summary>
    bool isInit;

    void Start()
    {

        close.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
        });

        if (!isInit)
        {
            InitContent();
        }
    }

    /// <summary>
    /// OnEnable runs before Start on first activation, so with announcements present the list is
    /// built here and the check in Start skips a second build.
    /// </summary>
    void OnEnable()
    {
        if (!isInit)
        {
            InitContent();
        }
    }

    void InitContent()
    {
        AnnounceItem first = null;

        print("GameController.manager.csMsgMan.annos : "+GameController.manager.csMsgMan.annos.Count);

        foreach (var an in GameController.manager.csMsgMan.annos)
        {
            var item = Instantiate(prefab);
            item.SetContent(an);
            item.dialog = this;
            item.transform.SetParent(parent, false);

            print("!!!!!");

            if (first == null)
            {
                first = item;


            }
        }

        if (first != null)
        {
            isInit = true;
            first.SetActive();
            noAno.gameObject.SetActive(false);
        }
        else
        {
            noAno.gameObject.SetActive(true);
        }
    }

    void Update()
    {

    }


    public void OnItemSelected(AnnounceItem item)
    {
        titleT.text = item.an.title;

        if (item.an.type == "image")
        {
            ContentT.gameObject.SetActive(false);

            // Keeps the current width and takes the height from the announcement, so the image
            // area has its final size before the download finishes.
            this.ContentImage.rectTransform.sizeDelta = new Vector2(this.ContentImage.rectTransform.sizeDelta.x, item.an.image_height);
            StartCoroutine(downloadImage(item.an.image_url));
        }
        else
        {
            ContentT.gameObject.SetActive(true);
            ContentImage.gameObject.SetActive(false);

            ContentT.text = item.an.content;
            sc.content = ContentT.rectTransform;
        }


        publisherT.text = item.an.publisher;
        timeT.text = item.an.publish_at;

        foreach(var b in imgs)
        {
            b.gameObject.SetActive(false);
        }
        // Tags "1" to "4" enable imgs[0] to imgs[3]; any other tag is ignored, and imgs needs at
        // least four entries.
        foreach(var q in item.an.tags)
        {
            if(q == "1")
            {
                imgs[0].gameObject.SetActive(true);
            }
            else if(q == "2")
            {
                imgs[1].gameObject.SetActive(true);
            }
            else if(q == "3")
            {
                imgs[2].gameObject.SetActive(true);
            }
            else if(q == "4")
            {
                imgs[3].gameObject.SetActive(true);
            }
        }


        // Reselecting the same item leaves its highlight on.
        if(lastSelectItem != null && lastSelectItem != item)
        {
            lastSelectItem.SetInavtive();
        }

        lastSelectItem = item;

    }

    IEnumerator downloadImage(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        // On a download error the coroutine ends without touching the UI.
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                // The 1x1 texture is only a placeholder; LoadImageIntoTexture gives it the size
                // and pixels of the downloaded image.
                Texture2D texture = new Texture2D(1, 1);
                www.LoadImageIntoTexture(texture);

                this.ContentImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                this.ContentImage.gameObject.SetActive(true);

                sc.content = ContentImage.rectTransform;
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        }
    }
}
