/*
 * Turns on the "LogCanvas" child of GameController at start in debug builds. In any build it also
 * does so after the pointer rests over this object for more than 10 seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InGameLogInvoke : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    bool isIn;
    float time;

    public void OnPointerEnter(PointerEventData eventData)
    {
        isIn = true;
        // Re-entering restarts the 10-second count; leaving stops it without resetting.
        time = 0;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isIn = false;
    }

    // Use this for initialization
    void Start()
    {
        if (Debug.isDebugBuild == true)
        {
            GameController.manager.transform.Find("LogCanvas").gameObject.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isIn)
        {
            time += Time.deltaTime;
            if (time > 10)
            {
                GameController.manager.transform.Find("LogCanvas").gameObject.SetActive(true);
                isIn = false;
            }
        }
    }
}
