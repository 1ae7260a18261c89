/*
 * A popup for a map name and its content text: Show fills both labels before activating it, and
 * cancel just hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnterGameAlert : MonoBehaviour {

    public Text mapText;
    public Text contentText;

	public EnterGameAlert() {
 
	}

    public void cancelButtonOnClick() {
        this.gameObject.SetActive(false);
    }

    public void Show(string name, string content) {
        mapText.text = name;
        contentText.text = content;
        this.gameObject.SetActive(true);
    }
}
