/*
 * Shows the user's FTP rounded to a whole number, so 250.4 appears as "FTP : 250". Refresh runs at
 * Start and after FTPDialog submits, and a value of 0.1 or less leaves the text empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class FTPShower : MonoBehaviour
{

    public Text Unit;

    // Use this for initialization
    void Start()
    {

        Refresh();
    }

    public void Refresh()
    {
        bool shouldClick = false;
        if (GameController.manager.userInfo.FTP > 0.1f)
        {
            Unit.text = "FTP : " + GameController.manager.userInfo.FTP.ToString("0");

            shouldClick = false;
        }
        else
        {

            Unit.text = string.Empty;
            shouldClick = true;
        }


    }

    // Update is called once per frame
    void Update()
    {

    }
}
