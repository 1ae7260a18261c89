using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose fill colour is set from code (mainColor): Refresh applies it, before a click (0)
/// and after one (1).
/// </summary>
public class NGButton : Button
{
    public Color mainColor = Color.white;

    public void Refresh(int state)
    {
        targetGraphic.color = mainColor;
    }
}
