using UnityEngine;
using UnityEngine.UI;

public class TipWindowCtrl : MonoBehaviour
{
	public Button btn;
	public Text text;
	// Use this for initialization
	void Awake ()
	{
		btn.onClick.AddListener (close);
	}

	/// <summary>
	/// This turns off the window's GameObject.
	/// </summary>
	void close ()
	{
		gameObject.SetActive (false);
	}

	public void setText (string msg)
	{
		text.text = msg;
	}
}
