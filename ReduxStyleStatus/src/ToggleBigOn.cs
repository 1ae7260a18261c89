/*
 * Every frame, a toggle that is on is made non-interactable, so a click cannot switch it off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleBigOn : MonoBehaviour
{
    private Toggle t;

    void Start()
    {
        t = GetComponent<Toggle>();
    }

    void Update()
    {
        if (t.isOn)
        {
            t.interactable = false;
        }
        else
        {
            t.interactable = true;
        }
    }
}
