/*
 * A text field that works as a searchable dropdown. SetAvailiableContent stores the full option
 * list and shows the default choice. Typing filters the options whose value contains the text and
 * shows them as buttons. Clicking a button or hiding the list commits the choice to selected_op
 * (key) and selected_value (value). __input_event_processing is false while the code writes
 * inputField.text itself, so those writes do not trigger filtering. While enabled, the component
 * sets GameController's disableInput.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchableSelect : MonoBehaviour
{
    public List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Holds the full option set. items is the filtered subset, and the shown buttons index into
    /// it.
    /// </summary>
    KeyValuePair<string, string>[] __all_items;
    public Button itemPrefab;
    public string selected_op;
    public string selected_value;
    public Transform content;
    public GameObject dropdown;
    public InputField inputField;
    bool __input_event_processing = true;
    void onItemClicked(int idx)
    {
        // Only the value is written here; HideDropdownList then maps it back to its key.
        inputField.text = items[idx].Value;
        inputField.DeactivateInputField();
        HideDropdownList();
    }
    void OnEnable()
    {
        GameController.manager.disableInput = true;    
    }
    void OnDisable()
    {
        GameController.manager.disableInput = false;
    }
    public void SetAvailiableContent(KeyValuePair<string, string>[] c, string default_key)
    {
        __all_items = c;
        __input_event_processing = false;
        // The first option is the fallback when default_key is not found, so c must hold at least
        // one option.
        inputField.text = c[0].Value;
        selected_op = c[0].Key;
        selected_value = c[0].Value;
        for (int i = 0; i < c.Length; ++i)
        {
            if (c[i].Key == default_key)
            {
                selected_op = default_key;
                selected_value = c[i].Value;
                inputField.text = c[i].Value;
                break;
            }
        }
        __input_event_processing = true;
    }
    public void ShowDropdownList()
    {
        var i = 0;
        // Existing child buttons are reused and new ones are made only as needed; any left over
        // are hidden below.
        var existCount = content.childCount;
        for (i = 0; i < items.Count; ++i)
        {
            Button item = null;
            if (i < existCount)
            {
                item = content.GetChild(i).GetComponent<Button>();
            }
            else
            {
                item = Instantiate<Button>(itemPrefab);
                item.transform.SetParent(content, false); 
            }
            item.GetComponentInChildren<Text>().text = items[i].Value;
            item.gameObject.SetActive(true);
            // Reused buttons keep listeners from earlier shows, so those are removed. idx is a
            // copy per loop pass, so each lambda gets its own index rather than the shared loop
            // variable.
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            var idx = i;
            item.onClick.AddListener(() => { onItemClicked(idx);});
        }
        if (i < content.childCount)
        {
            for (var j = i; j < content.childCount; ++j)
            {
                content.GetChild(j).gameObject.SetActive(false);
            }
        }
        dropdown.SetActive(true);
    }

    public void HideDropdownList()
    {
        dropdown.SetActive(false);
        // 查询 __all_items
        foreach (var op in __all_items)
        {
            if (op.Value == inputField.text)
            {
                selected_op = op.Key;
                selected_value = op.Value;
                break;
            }
        }
        __input_event_processing = false;
        if (inputField.text != selected_value)
        {
            inputField.text = selected_value;
        }
        __input_event_processing = true;
    }

    // Use this for initialization
    void Start()
    {
        inputField.onValueChanged.AddListener((string s) =>
        {
            if (!__input_event_processing)
                return;
            items.Clear();
            foreach (var op in __all_items)
            {
                // Contains is a case-sensitive substring test, so "ab" matches "cab".
                if (op.Value.Contains(s))
                {
                    items.Add(op);
                }
            }
            if (items.Count == 0)
            {
                // 输入的不在列表里. 
                inputField.text = inputField.text.Substring(0, inputField.text.Length - 1);
            }
            ShowDropdownList();
        });
    }
    // Update is called once per frame
    void Update()
    {

    }
}
