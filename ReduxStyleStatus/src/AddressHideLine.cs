/*
 * Hides the divider line on the last child of its parent and keeps it on every other sibling.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddressHideLine : MonoBehaviour {
    public Image line;
	// Use this for initialization
	void Start () {
        line.gameObject.SetActive(transform.GetSiblingIndex() != transform.parent.childCount - 1);
	}
}
