/*
 * When a child Text is wider than this RectTransform, scrolls it left and back like a marquee,
 * pausing three seconds at each end.
 */
using UnityEngine;
using UnityEngine.UI;

public class NameContainer : MonoBehaviour {
    private Text inner;

    private RectTransform rect;

    public float speed = 3;
    bool towardBack = true;

    public float sleepTime = -1;
	// Use this for initialization
	void Start () {
        inner = GetComponentInChildren<Text>();
        rect = GetComponent<RectTransform>();
        inner.rectTransform.pivot = new Vector2(0, 0.5f); //往右边变大
        
	}

    /// <summary>
    /// Snaps the text back to its start offset without changing the direction or the pause timer.
    /// </summary>
    public void ResetPosition()
    {
        inner.rectTransform.anchoredPosition = new Vector2(0, inner.rectTransform.anchoredPosition.y);
    }
	
	// Update is called once per frame
	void Update () {
        
       
        // The timer starts at -1, so scrolling begins at once; each pause set at an end uses up
        // frames until the timer drops to zero or below.
        if (sleepTime > 0)
        {
            sleepTime -= Time.deltaTime;
            return;
        }

        
        float width = inner.preferredWidth;
        float outerWidth = rect.rect.width;
        

        // This is the leftmost offset; for example, a 100-wide container and 160-wide text give
        // -60, so the text moves between 0 and -60.
        float max = outerWidth - width; //最大移动距离
        if (max > 0)
        {
            // Text that fits gets 0, so each move clamps straight back to 0 and only flips
            // direction with a pause, and the text stays still.
            max = 0;
        } //最大距离为0;
        float nextPos = 0;
        if (towardBack)
        {
            nextPos = inner.rectTransform.anchoredPosition.x - speed * Time.deltaTime;
            if(nextPos <max )
            {
                nextPos = max;
                towardBack = false;
                sleepTime = 3;
            }
            
            
        }
        else
        {
            nextPos = inner.rectTransform.anchoredPosition.x + speed * Time.deltaTime;
            if(nextPos>0)
            {
                nextPos = 0;
                towardBack = true;
                sleepTime = 3;
            }
            
        }
        inner.rectTransform.anchoredPosition = new Vector2(nextPos, inner.rectTransform.anchoredPosition.y);
    }
}
