using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scroll helper of a list: scrolls the ScrollRect on this object back to the top, or to show the
/// child at an index.
/// </summary>
public class ScrollCtrl : MonoBehaviour
{
    public void ResetScrollView()
    {
        GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
    }

    public void SetIndexAndChildCount(int index)
    {
        ScrollRect scroll = GetComponent<ScrollRect>();
        int count = scroll.content.childCount;
        scroll.verticalNormalizedPosition = count <= 1 ? 1f : 1f - Mathf.Clamp01((float)index / (count - 1));
    }
}
