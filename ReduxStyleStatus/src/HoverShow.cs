using UnityEngine;

/// <summary>
/// While isIn is false, the alpha falls by 0.01 per frame, so the fade speed depends on the frame
/// rate.
/// </summary>
public class HoverShow : MonoBehaviour
{
    //isIn is Set by External

    public CanvasGroup cg;
    public bool isIn;
    // Update is called once per frame
	void Update () {
        if (isIn)
        {
            cg.alpha = 1.0f;
        }
        else
        {
            cg.alpha -= 0.01f;
        }   
    }
}
