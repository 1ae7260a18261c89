/*
 * One row of the announcement list. SetContent fills it from an Announcement, and a click or a
 * call from the dialog runs SetActive, which highlights the row and hands it to
 * AnnounceDialog.OnItemSelected. SetInavtive restores the normal colour, font and background, and
 * the dialog calls it when another row is chosen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnnounceItem : MonoBehaviour, IPointerClickHandler
{
    public Text title;
    public Color priColor;
    public Color norColor;

    public Image[] imgs;

    public Image backgroundImage;

    public sync_messages.Announcement an;

    public AnnounceDialog dialog;

    public Font normalFont;
    public Font selectedFont;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// dialog must be assigned first; AnnounceDialog.InitContent sets it before calling this on the
    /// first row.
    /// </summary>
    public void SetActive()
    {
        title.color = priColor;
        title.font = selectedFont;
        dialog.OnItemSelected(this);

        backgroundImage.color = GameController.manager.ItemBgSelectedColor;

    }

    public void SetInavtive()
    {
        title.color = norColor;
        title.font = normalFont;
        backgroundImage.color = GameController.manager.ItemBgNormalColor;
    }

    public void SetContent(sync_messages.Announcement an)
    {
        this.an = an;

        string resTitle = an.title;

        // Titles longer than 10 characters are cut, e.g. a 14-character title shows its first 10
        // characters followed by "...".
        if (an.title.Length > 10)
        {
            resTitle = an.title.Substring(0, 10) + "...";
        }
        string[] tags = an.tags;

        title.text = resTitle;

        foreach(var a in imgs)
        {
            a.gameObject.SetActive(false);
        }

        bool big = false;

        // Same tag-to-icon mapping as the dialog: "1" to "4" enable imgs[0] to imgs[3], other tags
        // are ignored.
        foreach(var a in tags)
        {
            if(a == "1")
            {
                imgs[0].gameObject.SetActive(true);
                big = true;
            }
            else if(a == "2")
            {
                imgs[1].gameObject.SetActive(true);
                big = true;
            }
            else if(a == "3")
            {
                imgs[2].gameObject.SetActive(true);
                big = true;
            }
            else if(a == "4")
            {
                imgs[3].gameObject.SetActive(true);
                big = true;
            }
        }

        if(big)
        {
            // GetComponent must find a LayoutElement on this same object.
            this.GetComponent<LayoutElement>().preferredHeight = 130;
        }
        else
        {
            this.GetComponent<LayoutElement>().preferredHeight = 130;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        SetActive();
    }
}
