using UnityEngine;

/// <summary>
/// Highlight of the selected card: PlayEffect enlarges it and shows the highlight, Reset puts it
/// back.
/// </summary>
public class CardEffect : MonoBehaviour
{
    public GameObject highlight;
    public float selectedScale = 1.08f;

    public void PlayEffect()
    {
        transform.localScale = Vector3.one * selectedScale;
        highlight.SetActive(true);
    }

    public void Reset()
    {
        transform.localScale = Vector3.one;
        highlight.SetActive(false);
    }
}
