using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hides a dropdown item as soon as its toggle is on, so the chosen option is not listed.
/// </summary>
public class DropDownItemHideSelf : MonoBehaviour
{
    Toggle tog = null;

    // Use this for initialization
    void Start()
    {
        tog = GetComponent<Toggle>();
    }

    // Update is called once per frame
    void Update()
    {
        if (tog.isOn)
            gameObject.SetActive(false);
    }
}
