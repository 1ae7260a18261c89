/*
 * Configures the Image that draws the route sprite. SetContent sets the sprite, a preferred layout
 * width and a per-chart material copy with the elevation parameters. SetProgress writes riding
 * progress into that material, and FreshWidth recomputes the width once layout is known.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompChartItem :MonoBehaviour
{
    public LayoutElement layoutElement;
    public Image image;
    
    public void SetContent(float totalDis, float hRatio, float wRatio, Sprite sp, float maxEle, float minEle)
    {
        Debug.Log(totalDis+" ---------- "+wRatio);
        image.sprite = sp;
        float width = totalDis * wRatio;
        // Snaps a width that is nearly the screen width to exactly the screen width.
        if (Mathf.Approximately(width, Screen.width))
        {
            width = Screen.width;
        }
        layoutElement.preferredWidth = width;
        // Copying keeps these writes, and later _Progress writes, off the material the Image was
        // assigned.
        Material spv = new Material(image.material);

        spv.SetFloat("_LineDirection", 0);
        spv.SetFloat("_Ratio", hRatio);
        spv.SetFloat("_isSmooth", 1);
        spv.SetFloat("_MaxElevation", maxEle);
        spv.SetFloat("_MinElevation", minEle);
        spv.SetFloat("_Yoffset", -0.08333333f);
        image.material = spv;
    }

    public void SetProgress(float progress)
    {
        image.material.SetFloat("_Progress", progress);
        image.enabled = false;
        image.enabled = true;

    }

    public void FreshWidth(float totalDis, float wRatio)
    {
        Debug.Log(totalDis + " ---------- " + wRatio);
        float width = totalDis * wRatio;
        layoutElement.preferredWidth = width;
    }
}
