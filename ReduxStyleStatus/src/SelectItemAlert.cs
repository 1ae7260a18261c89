/*
 * A popup that shows a title above a SearchableSelect. ShowWithOption loads the options and stores
 * a callback. Confirm passes the selected key and value to that callback and then hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectItemAlert : MonoBehaviour
{
    public delegate void OpFunction(string key, string value);
    public Button confirmBtn;
    /// <summary>
    /// Only one callback is held, and each ShowWithOption call replaces it.
    /// </summary>
    OpFunction success = null;
    public Text text;
    public SearchableSelect select;
    // Use this for initialization
    void Start()
    {
        confirmBtn.onClick.AddListener(confirmBtnOnClick);
    }
    // Update is called once per frame
    void Update()
    {

    }
    void confirmBtnOnClick()
    {
        if (success != null)
        {
            success(select.selected_op, select.selected_value);
        }
        gameObject.SetActive(false);
    }

    public void ShowWithOption(string title, KeyValuePair<string, string>[] ops, string default_key, OpFunction func)
    {
        text.text = title;
        success = func;
        select.SetAvailiableContent(ops, default_key);
        gameObject.SetActive(true);
    }
}
