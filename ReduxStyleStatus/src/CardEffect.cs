using UnityEngine;

/// <summary>
/// Highlight of the selected card: PlayEffect shows the highlight, Reset hides it.
/// </summary>
public class CardEffect : MonoBehaviour
{
    public GameObject highlight;

    public void PlayEffect()
    {
        highlight.SetActive(true);
    }

    public void Reset()
    {
        highlight.SetActive(false);
    }
}
