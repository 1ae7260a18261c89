/*
 * Wraps one route as a UI image whose preferred width equals its number of elevation samples. The
 * image gets its own material copy, so shader settings such as line direction and vertical offset
 * differ per segment. Translate and ChangeDir update those settings, and GetLocalPosition maps a
 * distance on the route to a point inside the segment.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ElevationMapSegment : MonoBehaviour
{
    public Image img;
    public float ratio;
    public int length;
    public CatmullRomSpline route;
    public bool direction;
    public void Create(CatmullRomSpline route, bool dir)
    {
        direction = dir;
        this.route = route;
        img.sprite = route.elevationSprite;
        ratio = 10;

        length = route.elevations.Length;
        img.GetComponent<LayoutElement>().preferredWidth = length;
        // Copying the material keeps SetFloat calls on one segment from affecting the others.
        var mat = new Material(img.material);
        mat.SetFloat("_LineDirection", direction ? 0 : 1); 
        mat.SetFloat("_Ratio", ratio);
        mat.SetFloat("_LineWidth", 0.03f);
        mat.SetColor("_LineColor", Util.ColorFromString("#999999FF"));
        mat.SetColor("_GradientColor", Util.ColorFromString("#CCCCCCFF"));
        mat.SetColor("_BGColor", Util.ColorFromString("#E0E0E0FF"));
        mat.SetFloat("_isSmooth", 1);
        img.material = mat;
    }
    public void Translate(float yoffset)
    {
        img.material.SetFloat("_Yoffset", yoffset);
        // Toggling the image off and on follows each material change so the image refreshes.
        img.enabled = false;
        img.enabled = true;
    }
    public void ChangeDir(bool direction)
    {
        this.direction = direction;
        img.material.SetFloat("_LineDirection", direction ? 0 : 1);
        img.enabled = false;
        img.enabled = true;
    }
    public Vector2 GetLocalPosition(int distanceInRoute, float offset)
    {
        // When direction is false, x is mirrored: length 300 and distance 100 give x 200. The
        // unclamped distance is used here.
        float newDistance = direction ? (distanceInRoute) : (length - distanceInRoute);

        distanceInRoute = Mathf.Clamp(distanceInRoute, 0, route.elevations.Length - 1);
        // Example: elevation 150, offset 50, ratio 10 and height 100 give (100 / 1000) × 10 × 100
        // = 100.
        var yPos = (route.elevations[distanceInRoute] - offset) / 1000 * ratio * img.rectTransform.sizeDelta.y;
        return new Vector2(newDistance, yPos);
    }
}
