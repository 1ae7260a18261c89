/*
 * Holds the GameObject that contains this item's detail entries.
 */
using UnityEngine;

public class InfoItem : MonoBehaviour {

    public GameObject InfoDetailContainer;

	public InfoItem() {

	}
}
