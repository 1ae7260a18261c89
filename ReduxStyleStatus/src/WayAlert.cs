/*
 * Builds a road-choice popup from the activity's option list, with one WayBtn per option. Options
 * of type 2 also get a row of right-aligned dropdowns whose lists cascade, each one filtered by
 * the choice above it. Enabling the object starts InitUI, which waits several frames, rebuilds the
 * buttons, then preselects either the option holding GameController's selectRoadKey, restoring its
 * dropdown values, or the first button. The static selected field is the shared selection that
 * WayBtn reads every frame, and changing any dropdown rebuilds the row. getRoadKey turns the
 * current selection back into an option key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WayAlert : MonoBehaviour, IShortcutHandler
{
    public WayBtn btnItem;
    public Transform content;
    public GameObject bottom;
    public List<WayBtn> btns;
    public List<WayDropdown> dropdowns;
    /// <summary>
    /// Static, so every WayAlert and WayBtn shares one current selection; ClickSelf is where it
    /// gets set.
    /// </summary>
    public static WayBtn selected;
    public Text topText;
    private AlertFocusType type;
    /// <summary>
    /// Set at the end of InitUI and cleared on disable; Enter and arrow keys do nothing while it is
    /// false.
    /// </summary>
    private bool initFinish;

    private void OnEnable()
    {
        StartCoroutine(InitUI());
        ShortcutKeyCenter.center.currentInterface = this;
    }

    void OnDisable()
    {
        initFinish = false;
    }

    IEnumerator InitUI()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Util.DeleteChildren(content);
        topText.text = GameController.manager.activityMan.jhInfo.title;
        int count = GameController.manager.activityMan.jhInfo.options.Count;
        btns.Clear();
        for (int i = 0; i < count; i++)
        {
            WayBtn tmp = Instantiate<WayBtn>(btnItem);
            tmp.SetContent(this, GameController.manager.activityMan.jhInfo.options[i]);
            tmp.transform.SetParent(content.transform, false);
            // More than two options get narrower buttons: three options give 240 each, two give
            // 340 each.
            tmp.GetComponent<LayoutElement>().preferredWidth = count > 2 ? 240f : 340f;
            tmp.GetComponent<RectTransform>().sizeDelta = new Vector2(count > 2 ? 240f : 340f, 160f);
            btns.Add(tmp);
        }

        Debug.Log("GameController.manager.selectRoadKey : " + GameController.manager.selectRoadKey);

        // A stored road key is restored only when some option contains it. An unknown key, or no
        // key at all, falls back to clicking the first button if there is one.
        if (GameController.manager.selectRoadKey != string.Empty)
        {
            var item = GetCertainItem(GameController.manager.selectRoadKey);
            if (item == null)
            {
                if (count > 0)
                {
                    content.transform.GetChild(0).GetComponent<WayBtn>().ClickSelf();
                }
            }
            else
            {
                Debug.Log("start select : " + GameController.manager.selectRoadKey);
                // Waiting on the restore keeps initFinish false until the dropdown values are set.
                yield return StartCoroutine(clickCertainItem(GameController.manager.selectRoadKey, item));
            }
        }
        else
        {
            if (count > 0)
            {
                content.transform.GetChild(0).GetComponent<WayBtn>().ClickSelf();
            }
        }

        initFinish = true;
    }

    IEnumerator clickCertainItem(string key, JHInfoDetailItem item)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < content.childCount; i++)
        {
            WayBtn tmp = content.GetChild(i).GetComponent<WayBtn>();
            // Selects the first button whose option owns the key, which also rebuilds the dropdown
            // row for type 2.
            if (tmp.detail.optionKeys.Contains(key))
            {
                tmp.ClickSelf();
                Debug.Log("Find Item");
                break;
            }
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // After three more frames, a type 2 selection walks the visible dropdowns in order. It
        // fills each list, then sets its value to the saved string, so the next dropdown's list is
        // filtered by the value just set.
        if (selected.detail.type == 1)
        {
            selected.ClickSelf();
        }
        else if (selected.detail.type == 2)
        {
            int j = 0;
            int start = dropdowns.Count - selected.detail.key.Count;
            for (int i = 0; i < dropdowns.Count; i++)
            {
                if (!dropdowns[i].gameObject.activeSelf) continue;
                dropdowns[i].SetContent(selected.detail.key[j], getList(start, i, selected.detail));
                // Setting value can raise onValueChanged, which the Start listeners route to
                // RefreshBottomUI(true).
                dropdowns[i].GetComponent<Dropdown>().value = GetDropDownValue(dropdowns[i].GetComponent<Dropdown>(), item.strLists[j]);
                j++;
            }
        }
    }
    int GetDropDownValue(Dropdown dropdown, string str)
    {
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            if (dropdown.options[i].text == str)
            {
                return i;
            }
        }
        // A string not found in the options maps to index 0, the first option.
        return 0;
    }


    /// <summary>
    /// Scans the options in list order and returns the item of the first option whose keys include
    /// the key, or null if none do.
    /// </summary>
    JHInfoDetailItem GetCertainItem(string key)
    {
        int l = GameController.manager.activityMan.jhInfo.options.Count;
        for (int j = 0; j < l; j++)
        {
            JHInfoDetail detail = GameController.manager.activityMan.jhInfo.options[j];
            for (int i = 0; i < detail.optionKeys.Count; i++)
            {
                if (detail.optionKeys[i] == key)
                {
                    return detail.optionsDict[key];
                }
            }
        }
        return null;

    }

    void Start()
    {
        for (int i = 0; i < dropdowns.Count; i++)
        {
            // Any dropdown change rebuilds the whole row, so the dropdowns after it get lists
            // filtered by the new choice.
            dropdowns[i].GetComponent<Dropdown>().onValueChanged.AddListener((int index) =>
             {
                 RefreshBottomUI(true);
             });
        }
    }


    void Update()
    {
    }

    /// <summary>
    /// A type 1 option maps to its first key, or to an empty string when it has none. Other types
    /// must match the visible dropdown texts against an item.
    /// </summary>
    public string getRoadKey()
    {
        if (selected.detail.type == 1)
        {
            if (selected.detail.key.Count > 0)
            {
                return selected.detail.key[0];
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            List<string> strings = new List<string>();
            for (int i = 0; i < dropdowns.Count; i++)
            {
                if (!dropdowns[i].gameObject.activeSelf) continue;
                Dropdown dropdown = dropdowns[i].GetComponent<Dropdown>();
                strings.Add(dropdown.options[dropdown.value].text);
            }
            string res = string.Empty;
            // Returns the first key whose item strings all equal the visible dropdown texts in
            // order. For example, dropdowns showing A and X against items [A,Y] and [A,X] pick the
            // second; no match gives an empty string.
            for (int i = 0; i < selected.detail.optionKeys.Count; i++)
            {
                JHInfoDetailItem item = selected.detail.optionsDict[selected.detail.optionKeys[i]];
                bool same = true;
                for (int j = 0; j < item.strLists.Count; j++)
                {
                    if (item.strLists[j] != strings[j])
                    {
                        same = false;
                    }
                }
                if (same)
                {
                    return selected.detail.optionKeys[i];
                }
            }
        }
        return string.Empty;
    }

    public void RefreshBottomUI(bool show)
    {
        bottom.SetActive(show);
        if (show)
        {
            // Dropdowns are right-aligned to the key count. With 3 dropdowns and 2 keys, start is
            // 1, so dropdown 0 is hidden and dropdowns 1 and 2 get the titles key[0] and key[1].
            int start = dropdowns.Count - selected.detail.key.Count;
            int j = 0;
            for (int i = 0; i < dropdowns.Count; i++)
            {
                dropdowns[i].gameObject.SetActive(i >= start);
                if (i >= start)
                {
                    dropdowns[i].SetContent(selected.detail.key[j++], getList(start, i, selected.detail));
                }
            }
        }
    }
    /// <summary>
    /// The first visible dropdown lists every distinct strLists[0]. Each later one lists the
    /// distinct values at its own level among items whose previous level equals the selected text
    /// of the dropdown above. With items [A,X], [A,Y] and [B,Z], the first list is A, B, and
    /// picking A gives X, Y.
    /// </summary>
    List<string> getList(int start, int current, JHInfoDetail detail)
    {
        List<string> list = new List<string>();
        if (start == current)
        {
            for (int i = 0; i < detail.optionKeys.Count; i++)
            {
                JHInfoDetailItem item = detail.optionsDict[detail.optionKeys[i]];
                if (!list.Contains(item.strLists[0]))
                {
                    list.Add(item.strLists[0]);
                }
            }
        }
        else
        {
            Dropdown dropdown = dropdowns[current - 1].GetComponent<Dropdown>();
            // An out-of-range value on the dropdown above is reset to 0 before its text is read.
            if (dropdown.value >= dropdown.options.Count)
            {
                dropdown.value = 0;
            }
            string key = dropdown.options[dropdown.value].text;
            for (int i = 0; i < detail.optionKeys.Count; i++)
            {
                JHInfoDetailItem item = detail.optionsDict[detail.optionKeys[i]];
                if ((item.strLists[current - start - 1] == key))
                {
                    if (!list.Contains(item.strLists[current - start]))
                    {
                        list.Add(item.strLists[current - start]);
                    }
                }
            }
        }
        return list;
    }


    #region keyboard

    void IShortcutHandler.EscKeyOnClick()
    {
        // Closes the popup through the WayAlertBg on the same object, which also hands shortcut
        // focus back.
        GetComponent<WayAlertBg>().HideSelf();
    }

    void IShortcutHandler.TabKeyOnClick()
    {

    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        if (!initFinish)
        {
            return;
        }
        // Enter presses the start button of the panel that owns the background.
        GetComponent<WayAlertBg>().parent.startBtn.onClick.Invoke();
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        if (!initFinish)
        {
            return;
        }

        if (key == KeyCode.RightArrow)
        {       
            if (type == AlertFocusType.Top)
            {
                int currentIndex = 0;
                // Right moves to the next button and stays put on the last one. If the selected
                // button is missing from btns, index 0 counts as current; with 3 buttons and the
                // third selected, Right keeps the third.
                for (int i = 0; i < btns.Count; i++)
                {
                    if (btns[i] == selected)
                    {
                        currentIndex = i;
                        break;
                    }
                }
                int targetIndex = currentIndex + 1 >= btns.Count ? currentIndex : currentIndex + 1;
                btns[targetIndex].ClickSelf();
            }
            else if (type == AlertFocusType.Bottom)
            {

            }
        }
        else if (key == KeyCode.LeftArrow)
        {          
            if (type == AlertFocusType.Top)
            {
                int currentIndex = 0;
                for (int i = 0; i < btns.Count; i++)
                {
                    if (btns[i] == selected)
                    {
                        currentIndex = i;
                        break;
                    }
                }
                // Left mirrors Right, stopping at the first button.
                int targetIndex = currentIndex - 1 < 0 ? 0 : currentIndex - 1;
                btns[targetIndex].ClickSelf();
            }
            else if (type == AlertFocusType.Bottom)
            {

            }
        }

    }

    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
        if (!initFinish)
        {
            return;
        }

        if (type == AlertFocusType.Top)
        {
      
        }
        else if (type == AlertFocusType.Bottom)
        {

        }
    }
    #endregion
}
