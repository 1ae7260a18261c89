using UnityEngine;

public class SuccessPop : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Enter on either the main keyboard or the keypad counts as pressing OK.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OkButtonOnClick();
        }
    }

    public void OkButtonOnClick()
    {

    }
}
