/*
 * Keeps one ShortcutKeyCenter alive across scene loads, and each frame passes keyboard input to
 * whichever IShortcutHandler sits in currentInterface, which screens reassign to move keyboard
 * focus. At most one key event is dispatched per frame, in a fixed priority: Escape, Enter, Tab,
 * then arrow presses, then arrow releases.
 */
using UnityEngine;
using SYVOVIO;
using UnityEngine.UI;

public class ShortcutKeyCenter : MonoBehaviour {

    public static ShortcutKeyCenter center = null;

    public IShortcutHandler currentInterface;

    void Awake()
    {
        if (center == null) //If there is no instance already
        {
            center = this;     //This is the instance 
            DontDestroyOnLoad(gameObject);
        }
        else if (center != this)  //If instance already exists and it's not this:
            Destroy(gameObject);    //Destroy this, enforce the singleton, then you will only have one singleton.
    }

    // Use this for initialization
    void Start () {
    
    }

    // Update is called once per frame
    void Update () {
        // Equals(null) also catches a handler whose Unity object has been destroyed, which the
        // plain null check misses; all input is ignored during the tutorial.
        if (currentInterface == null || currentInterface.Equals(null) || GameController.manager.inTutorialMode)
        {
            return;
        }

	    // If Escape and Enter go down in the same frame, only Escape is handled.
	    if ( Input.GetKeyDown(KeyCode.Escape))
        {
            currentInterface.EscKeyOnClick();
        }
        else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            currentInterface.EnterKeyOnClick();
        }
        else if (Input.GetKeyDown(KeyCode.Tab))
        {
            currentInterface.TabKeyOnClick();
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            currentInterface.ArrowKeyOnPress(KeyCode.UpArrow);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            currentInterface.ArrowKeyOnPress(KeyCode.DownArrow);
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            currentInterface.ArrowKeyOnPress(KeyCode.LeftArrow);
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            currentInterface.ArrowKeyOnPress(KeyCode.RightArrow);
        }
        else if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            currentInterface.ArrowKeyOnRelease(KeyCode.UpArrow);
        }
        else if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            currentInterface.ArrowKeyOnRelease(KeyCode.DownArrow);
        }
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            currentInterface.ArrowKeyOnRelease(KeyCode.LeftArrow);
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            currentInterface.ArrowKeyOnRelease(KeyCode.RightArrow);
        }
    }
}
