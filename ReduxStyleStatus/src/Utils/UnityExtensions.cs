using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods the scripts call on Unity objects.
/// </summary>
public static class UnityExtensions
{
    /// <summary>SetActive only when the state changes (skips the OnEnable/OnDisable work otherwise).</summary>
    public static void SetActiveFast(this GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
            go.SetActive(active);
    }

    public static void SetInteractable(this Selectable selectable, bool interactable)
    {
        selectable.interactable = interactable;
    }
}
