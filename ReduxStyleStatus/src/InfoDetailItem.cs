/*
 * Holds the Text component that a detail entry shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoDetailItem : MonoBehaviour {

    public Text showText;

	public InfoDetailItem() {
 
	}
}
