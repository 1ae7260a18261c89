/*
 * Punches a click-through hole in a full-screen UI mask. Every frame it reads the hole's shape
 * from the image's material. If the mouse is inside the circle or rectangle, it turns raycasting
 * off so clicks reach the UI beneath; otherwise it turns raycasting on.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskDetect : MonoBehaviour
{
    private Image img;

    void Start()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        // With no material there is no hole, so the whole image blocks input.
        if (img.material != null)
        {
            if (img.material.name == "ScreenMaskCircle")
            {
                // Moves the mouse origin to the screen centre, the same space _Center is compared
                // in. On 1920x1080, mouse (1060, 640) becomes (100, 100); with _Center (0,0) that
                // is about 141 away, so a _Radius of 150 lets the click through.
                Vector3 mousePos = new Vector3(Input.mousePosition.x - Screen.width * 0.5f, Input.mousePosition.y - Screen.height * 0.5f, 0);
                float centerX = img.material.GetVector("_Center").x;
                float centerY = img.material.GetVector("_Center").y;
                float Radius = img.material.GetFloat("_Radius");
                if (Mathf.Sqrt((mousePos.x - centerX) * (mousePos.x - centerX) + (mousePos.y - centerY) * (mousePos.y - centerY)) <= Radius)
                    img.raycastTarget = false;
                else
                    img.raycastTarget = true;
            }
            else if (img.material.name == "ScreenMaskRect")
            {
                Vector3 mousePos = new Vector3(Input.mousePosition.x - Screen.width * 0.5f, Input.mousePosition.y - Screen.height * 0.5f, 0);
                float centerX = img.material.GetVector("_Center").x;
                float centerY = img.material.GetVector("_Center").y;
                float Width = img.material.GetFloat("_Width");
                float Height = img.material.GetFloat("_Height");
                // Inclusive box test: the hole spans half of _Width and half of _Height on each
                // side of _Center.
                if (mousePos.x <= centerX + 0.5 * Width && mousePos.x >= centerX - 0.5 * Width && mousePos.y <= centerY + 0.5 * Height && mousePos.y >= centerY - 0.5 * Height)
                    img.raycastTarget = false;
                else
                    img.raycastTarget = true;
            }
        }
        else
            img.raycastTarget = true;
    }
}
