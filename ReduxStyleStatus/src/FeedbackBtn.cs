/*
 * Represents one selectable feedback topic. Clicking it, or starting with selected set, makes the
 * FeedbackDialog select it, and the dialog calls Active or DeActive to show or hide its arrow and
 * set selected. Its subject string becomes the subject of the sent feedback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

public class FeedbackBtn : MonoBehaviour, IPointerClickHandler
{
    private Image bg;

    public Image arrowImage;

    [HideInInspector]
    public Text t;

    public bool selected = false;

    public FeedbackDialog dialog;

    public string subject;

    // Use this for initialization
    void Start()
    {
        bg = GetComponent<Image>();
        t = GetComponentInChildren<Text>();
        if (selected)
        {
            dialog.OnSelect(this);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Active()
    {
        arrowImage.enabled = true;
        selected = true;
    }

    public void DeActive()
    {
        arrowImage.enabled = false;
        selected = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        dialog.OnSelect(this);

    }
}
