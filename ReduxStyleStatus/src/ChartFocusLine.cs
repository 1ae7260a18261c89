/*
 * ChartFocusLine hands its own RectTransform to the nearest WMG_Graph_Tooltip above it, once two
 * frames have ended, and then hides itself. KeyPointTag is a screen-space label that follows a
 * world Transform through the camera of a RealMapMan. Its coroutine re-projects the target every
 * two frames. It also fades the label out through its CanvasGroup while that camera's object is
 * inactive. SetContent fills the label's name and its rank, altitude and distance lines.
 */
using UnityEngine;
using System.Collections;
// newtonsoft
using Newtonsoft.Json;
using Lib;
using Newtonsoft.Json.Linq;

public class ChartFocusLine : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        WMG_Graph_Tooltip theToolTip = transform.GetComponentInParent<WMG_Graph_Tooltip>();
        if (theToolTip != null)
        {
            theToolTip.theFocusLine = transform.GetComponent<RectTransform>();
        }
        // Hidden whether or not a tooltip was found.
        gameObject.SetActive(false);
    }
}

public class KeyPointTag : MonoBehaviour
{
    public Transform target;
    RectTransform rect;
    public RealMapMan man;

    public UnityEngine.UI.Text name;
	public UnityEngine.UI.Text detail;

    CanvasGroup cg;

    void Start()
    {
        rect = GetComponent<RectTransform>();
        cg = GetComponent<CanvasGroup>();
        // Started by name; it loops for as long as this object is active. It uses rect and cg, so
        // it has to start after they are fetched.
        StartCoroutine("SetNameTagPosition");
    }

    void Update()
    {
    }

    public void SetContent(KeyPoint p, int rank)
    {
        double distance = p.distance;
        string d;

        // Over 1000 m the distance shows in km with one decimal, e.g. 1534 gives "1.5km". Exactly
        // 1000 still shows as "1000m".
        if (distance > 1000)
        {
            d = (distance / 1000).ToString("0.0") + "km";
        }
        else
        {
            d = distance.ToString("0") + "m";
        }

        float elevation = (float)p.elevation;

        name.text = p.title;

        string r = rank.ToString();
        // A rank of zero or below shows "--" instead of a number.
        if (rank <= 0)
        {
            r = "--";
        }

        detail.text = I18N.manager.GetText("Rank") + ":" + r + "\n" + I18N.manager.GetText("Altitude") + ":" + elevation.ToString("0") + "m\n" + I18N.manager.GetText("Distance") + ":" + d;
    }

    IEnumerator SetNameTagPosition()
    {
        while (true)
        {
            Vector3 p = man.theCamera.WorldToScreenPoint(target.position);
            rect.position = new Vector3(p.x, p.y, -1);
            // The label is hidden through alpha rather than deactivated. Deactivating the object
            // would stop this coroutine, and with it the tracking.
            if (man.theCamera.gameObject.activeSelf)
            {
                cg.alpha = 1.0f;
            }
            else
            {
                cg.alpha = 0.0f;
            }

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }
    }
}
