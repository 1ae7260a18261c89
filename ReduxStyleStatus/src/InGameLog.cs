/*
 * Copies every Unity log message into a Text, colouring it by log type. Runs of identical
 * consecutive entries collapse into one entry followed by a `^n$` repeat counter. The buttons
 * clear the text and counter, and hide or show the log view.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameLog : MonoBehaviour
{
    public Button clearBtn;
    public Button hideBtn;
    public Button showBtn;
    public Transform logParent;
    public GameObject sc;
    public Text text;

    int count;
    string last = "";
    // Use this for initialization
    void Start()
    {
        clearBtn.onClick.AddListener(() =>
        {
            text.text = "";
            last = "";
            count = 0;
        });
        hideBtn.onClick.AddListener(() =>
        {
            sc.SetActive(false);
            showBtn.gameObject.SetActive(true);
        });
        showBtn.onClick.AddListener(() =>
        {
            sc.SetActive(true);
            showBtn.gameObject.SetActive(false);
        });
        Application.logMessageReceived += HandleLog;
    }


    void HandleLog(string message, string stackTrace, LogType type)
    {
        string str = "";
        switch (type)
        {
            // Error gets one colour and Log another; warnings, asserts and exceptions share a
            // third.
            case LogType.Error:
                str = "<color=#ff0000ff>" + message + "\n" + stackTrace + "</color>\n";
                break;
            case LogType.Log:
                str = "<color=#ffffffff>" + message + "\n" + stackTrace + "</color>\n";
                break;
            default:
                str = "<color=#0000ffff>" + message + "\n" + stackTrace + "</color>\n";
                break;
        }
        
        if (str != last)
        {
            text.text += str;
            count = 0;
        }
        else
        {
            count++;
            // On the first repeat a marker is appended. Later repeats cut from the last '^' and
            // write the new count: a third identical message turns "^1$" into "^2$".
            int lh = text.text.LastIndexOf('^');
            if (count == 1 || lh < 0)
            {
                text.text += "^"+ count + "$";
            }
            else
            {
                text.text = text.text.Substring(0, lh) + "^" + count + "$";
            }
        }
        last = str;
    }
}
