/*
 * One row of the task list; setContent draws it from a TaskItemDetail, and a click selects its tid
 * through TaskReducer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using ReduxStyleStatus;

public class TaskItem : MonoBehaviour, IPointerClickHandler
{
    public Text nameText;
    public Image background;
    public GameObject checkIcon;
	public GameObject newIcon;
    private TaskItemDetail current;

    public void setContent(TaskItemDetail item, bool sel)
    {
        current = item;
        nameText.text = item.name;
        background.enabled = sel;

        // State 1 shows the check and state -1 hides the row; the new badge needs isNew with
        // details not yet fetched.
        checkIcon.gameObject.SetActive(item.state == 1);
		newIcon.gameObject.SetActive(!item.fetchDetail && item.isNew);
        gameObject.SetActive(!(item.state == -1));
    }

    public void OnPointerClick(PointerEventData data)
    {
        GameStatusManager.Inst().GetReducer<TaskReducer>().SelectTask(current.tid);
    }
}
