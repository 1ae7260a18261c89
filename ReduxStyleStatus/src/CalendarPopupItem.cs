/*
 * Holds the Text label that a calendar popup entry shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalendarPopupItem : MonoBehaviour {

	public Text text;
}
