/*
 * Shows a collapsible group header in a workout list. Start hooks the head's pointer-enter
 * callback so that hovering makes this item the container's selectedListItem. Update highlights or
 * resets the item by comparing that selection with its own ClassListItemShortcut, as the detail
 * rows do. SetOpenStatus rotates the arrow, while ChangeOpenStatus also toggles the
 * AccordionElement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DG.Tweening;
using Utils;

public class WorkoutListItem : MonoBehaviour
{
    public Text nameText;
    public Image arrowImage;

    public Image background;
    public Image outline;

    public bool selected = false;

    public WorkoutContainer parent;

    public WorkoutListItemHead head;

    public bool open = false;
	// Use this for initialization
	void Start ()
	{
        head.onEnter = () =>
        {
            parent.selectedListItem = GetComponent<ClassListItemShortcut>();
        };
    }
    public void SetName(string name)
    {
        nameText.text = name;
    }

    public void SetOpenStatus(bool isOpen)
    {
        open = isOpen;
        if (isOpen)
        {
            // When open, the arrow is rotated to 90 degrees on z; when closed, to 180.
            arrowImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
        }
        else
        {
            arrowImage.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
    }

    public void ChangeOpenStatus()
    {
        open = !open;
        SetOpenStatus(open);
        // Setting isOn keeps the accordion's expanded state matching the arrow.
        GetComponent<AccordionElement>().isOn = open;
    }

    void Update()
    {
        if (parent.selectedListItem == null)
        {
            return;
        }

        if(parent.selectedListItem == GetComponent<ClassListItemShortcut>())
        {
            if (!selected)
            {
                selected = true;
                outline.gameObject.SetActiveFast(true);
                background.color = new Color(1, 1, 1, 0.2f);
            }
        }

        if(parent.selectedListItem != GetComponent<ClassListItemShortcut>())
        {
            if (selected)
            {
                Reset();
            }
        }
    }
    public void Reset()
    {
        selected = false;
        // The unselected alpha here is 6/255, slightly more visible than the 3/255 used by detail
        // rows.
        background.color = new Color(1, 1, 1, 6 / 255.0f);
        outline.gameObject.SetActiveFast(false);
    }
}
