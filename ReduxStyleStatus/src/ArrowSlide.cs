/*
 * Moves a highlight along a row of arrow images. Every timeDelta seconds, the arrow at currentIdx
 * gets the highlight color, the rest get the base color, and the index advances and wraps.
 * setState picks the color pair: 0 and 1 when forward, 2 and 3 otherwise, so colors needs four
 * entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowSlide : MonoBehaviour
{
    public List<Image> arrows;

    public float timeDelta = 1;
    
    private int currentIdx;
    
    public List<Color> colors;

    private bool forward = true;
    
    private void Start()
    {
        StartCoroutine(arrowSlide());

        currentIdx = 0;
    }

    public void setState(bool f)
    {
        forward = f;
    }
    
    private IEnumerator arrowSlide()
    {
        for (;;)
        {
            yield return new WaitForSeconds(timeDelta);

            for (var i = 0; i < arrows.Count; i++)
            {
                if (forward)
                {
                    arrows[i].color = (currentIdx == i) ? colors[0] : colors[1];    
                }
                else
                {
                    arrows[i].color = (currentIdx == i) ? colors[2] : colors[3];
                }
            }

            // With 3 arrows the lit index goes 0, 1, 2, 0.
            currentIdx = (currentIdx + 1) % (arrows.Count);
        }
    }
}
