/*
 * Shows Application.version in the Text component on the same object at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour
{
    void Start ()
	{
	    GetComponent<Text>().text = Application.version;
	}
}
