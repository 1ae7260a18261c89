/*
 * Holds the Text label this item displays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectBoxItem : MonoBehaviour {

	public Text showText;
}
