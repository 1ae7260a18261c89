/*
 * Indicator for one carousel event. SetContent draws it opaque white when the current index equals
 * idx and half transparent otherwise, and a click asks the scroll to jump to idx.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

public class ActivitySelectButton : MonoBehaviour
{
    private Image image;
    private Button button;
    public int idx;
    public ActivityScroll scroll;

    private void Start()
    {
    }

    /// <summary>
    /// Each call adds one more click listener.
    /// </summary>
    public void RegisterListener()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        button.onClick.AddListener(() =>
        {
            scroll.ChangeLogicIndex(idx);
        });
    }

    public void SetContent(int index)
    {
        image = GetComponent<Image>();
        image.color = index == idx ? Color.white : Utils.Util.ColorFromString("#FFFFFF", 0.5f);
    }
}
