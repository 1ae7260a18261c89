using UnityEngine;

/// <summary>
/// Animated status mark of the ANT / BLE search on the device page; PlayAnim restarts it.
/// </summary>
public class ANTBLEStatueUI : MonoBehaviour
{
    public string stateName = "play";

    public void PlayAnim()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
            animator.Play(stateName, -1, 0f);
    }
}
