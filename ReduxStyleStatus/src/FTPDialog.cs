/*
 * Dialog for entering the user's FTP. The confirm button stays disabled until the input parses,
 * and InputValueChange pulls values at the ends to 0 and 2000. OnSubmint stores the number in the
 * user info as a float, refreshes the linked FTPShower and closes the dialog. Opening it focuses
 * the input on the next Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;

public class FTPDialog : MonoBehaviour
{

    public FTPShower ftpS;

    public Button exit;

    public Button confirm;

    public Button startTest;

    public InputField input;

    // Use this for initialization
    void Start()
    {
        confirm.interactable = false;

        input.onValueChanged.AddListener(this.InputValueChange);
        confirm.onClick.AddListener(this.OnSubmint);
        exit.onClick.AddListener(() => {
            this.gameObject.SetActive(false);
        });
        
    }

    void InputValueChange(string result)
    {
        int ftp = -1;
        try
        {
            ftp = int.Parse(input.text);
        }
        catch
        {
            confirm.interactable = false;
            return;
        }
        // Zero or negative values are rewritten as "0" and return before confirm is enabled.
        // Values of 2000 or more become "2000" and enable it.
        if (ftp <= 0)
        {
            input.text = "0";
            return;
        }
        if (ftp >= 2000)
        {
            input.text = "2000";
        }
        confirm.interactable = true;

    }

    //聚焦
    private bool fireInputFocus = false;

    void OnEnable()
    {
        fireInputFocus = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (fireInputFocus)
        {
            fireInputFocus = false;
            input.Select();
        }
    }

    //提交时候的操作
    public void OnSubmint()
    {
        // Parses the text again. If that fails, confirm is disabled and the dialog stays open.
        int ftp = -1;
        try
        {
            ftp = int.Parse(input.text);
        }
        catch
        {
            confirm.interactable = false;
            return;
        }
        var ftpFloat = (float)ftp;
        GameController.manager.userInfo.FTP = ftpFloat;
        ftpS.Refresh();
        this.gameObject.SetActive(false);

    }

}
