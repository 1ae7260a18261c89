/*
 * Opens the big route map when the minimap is clicked, except in build scenes 7 and 8. In Match
 * mode it also restarts painting of the selected event's lines, directions and distance. Any
 * earlier painting coroutine is stopped first so that two never draw at once.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils;

public class MiniMapDim : UnityEngine.MonoBehaviour, IPointerClickHandler
{
    RouteMinMap mapControl;

    Coroutine paintCoroutine;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!IsMapEnable())
            return;
        GameUIControl.instance.ridingMapUI.BigMap.SetActive(true);
        GameUIControl.instance.ridingMapUI.MinMap.ChangeCameraView(true);

        if (GameController.manager.CurMatchType == MatchType.Match)
        {
            if (paintCoroutine != null)
            {
                StopCoroutine(paintCoroutine);
            }
            paintCoroutine = StartCoroutine(Utils.Util.PaintMap(mapControl,
                GameController.manager.eventManager.selectedInfo.lines,
                GameController.manager.eventManager.selectedInfo.directions,
                GameController.manager.eventManager.selectedInfo.matchInfo.distance));
        }
    }

    bool IsMapEnable()
    {
        int sceneIndex = SceneManager.GetActiveScene().buildIndex;
        return (sceneIndex != 7) && (sceneIndex != 8);
    }

    void Start()
    {
        GetComponent<CanvasGroup>().alpha = 1;
        // The route map is looked up only once, here, so it has to exist in the scene before Start
        // runs.
        mapControl = GameObject.FindObjectOfType<RouteMinMap>();
    }
}
