/*
 * Picks the CanvasScaler match mode once at start: wider than 1.8:1 matches height, otherwise
 * width. A present BikeManager overrides both with a 1920x1080 reference that matches width.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResizeCanvas : MonoBehaviour
{
    public CanvasScaler cs;
    // Use this for initialization
    void Start()
    {
        float w = Screen.width;
        float h = Screen.height;
        if (w / h > 1.8f)
        {
            this.cs.matchWidthOrHeight = 1;
        }
        else
        {
            this.cs.matchWidthOrHeight = 0;
        }

        if (BikeManager.manager != null)
        {
            cs.referenceResolution = new Vector2(1920, 1080);
            cs.matchWidthOrHeight = 0;
        }
    }
}
