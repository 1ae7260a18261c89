/*
 * Shows one selectable workout row inside a WorkoutContainer. SetContent stores the workout, its
 * PreWorkout and the container, and fills a label about payment or access. Clicking either offers
 * purchase of a paid class or reports the workout to the container. Hovering makes the row the
 * container's selectedListItem, and Update compares that with this object's ClassListItemShortcut
 * to switch the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using DG.Tweening;
using Utils;

public class WorkoutListDetailItem : MonoBehaviour, IPointerEnterHandler
{
    public Text nameText;
    public Text freeText;

    public WorkoutContainer parent;

    public Workout curDetail;
    public Button selfButton;

    private Workout curWorkout;
    private PreWorkout curPreworkout;
    private WorkoutContainer workoutContainer;

    public bool selected = false;

    public Image background;
    public Image outline;

    // Use this for initialization
    private void Start()
    {
        selfButton.onClick.AddListener(() => { selfButtonOnClick(); });
        // This replaces any Image assigned to background in the Inspector with the one on this
        // object.
        background = GetComponent<Image>();
    }

    public void SetContent(Workout detail, WorkoutContainer wc, PreWorkout pre)
    {
        curWorkout = detail;
        nameText.text = detail.name;
        parent = wc;
        curDetail = detail;
        curPreworkout = pre;
        workoutContainer = wc;
        // A class that must be paid for shows the expenseClass text. A zero or negative price
        // shows text chosen by available: -1 VIP, 0 free, 1 hides the label, other values leave it
        // unchanged. A positive price without shouldPay clears the label.
        if (!pre.shouldPay)
        {
            if (pre.price <= 0.0f)
            {
                switch (detail.available)
                {
                    case -1:
                        freeText.text = I18N.manager.GetText("forVip");
                        break;

                    case 0:
                        freeText.text = I18N.manager.GetText("forFree");
                        break;

                    case 1:
                        freeText.gameObject.SetActive(false);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                freeText.text = string.Empty;
            }
        }
        else
        {
            freeText.text = I18N.manager.GetText("expenseClass");
        }
    }

    public void selfButtonOnClick()
    {
        // For a paid class, the alert's first action opens buyUrl and the second reloads the
        // detail panel for classid; the row is not selected.
        if (curPreworkout.shouldPay)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("classShouldBuy"), () => { Application.OpenURL(curPreworkout.buyUrl); }, () => { workoutContainer.InitClassDetailPanel(curPreworkout.classid, true, true); }, curPreworkout.price + I18N.manager.GetText("moneyBuy"), I18N.manager.GetText("boughtRefresh"), -1, true, string.Empty, false);
            return;
        }

        parent.OnSelectStepItem(curDetail.id, curWorkout.available == -1);
    }

    private void Update()
    {
        // With nothing selected, the current highlight is left as it is.
        if (parent.selectedListItem == null)
        {
            return;
        }

        if (parent.selectedListItem == GetComponent<ClassListItemShortcut>())
        {
            // The selected flag limits the styling to the frame the selection changes instead of
            // every frame.
            if (!selected)
            {
                selected = true;
                outline.gameObject.SetActiveFast(true);
                background.color = new Color(1, 1, 1, 0.2f);
            }
        }

        if (parent.selectedListItem != GetComponent<ClassListItemShortcut>())
        {
            if (selected)
            {
                Reset();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        parent.selectedListItem = GetComponent<ClassListItemShortcut>();
    }

    public void Reset()
    {
        selected = false;
        background.color = new Color(1, 1, 1, 3 / 255.0f);
        outline.gameObject.SetActiveFast(false);
    }
}
