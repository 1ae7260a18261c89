/*
 * Answers whether a touch or screen point lies over UI, through the shared Instance. The finger-id
 * overload asks the current EventSystem directly. The position overloads build a PointerEventData
 * and count raycast hits, either through every raycaster the EventSystem knows or only through the
 * GraphicRaycaster on the given canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class ClickIsOverUI
{
    public static ClickIsOverUI Instance = new ClickIsOverUI();

    /// <summary>
    /// 判断手指是否在UI上点击
    /// 鼠标使用EventSystem.current.IsPointerOverGameObject();
    /// 触摸使用EventSystem.current.IsPointerOverGameObject(int fingerId);
    /// </summary>
    public bool IsPointerOverUIObject(int fingerID)
    {
        return EventSystem.current.IsPointerOverGameObject(fingerID);
    }

    //先获取EventSystem脚本，调用RaycastAll()方法直接投射到UI
    //最后通过结果的数量进行判定!
    public bool IsPointerOverUIObject(Vector2 screenPosition)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        //使用由鼠标（或触控）位置确定的 2D 矢量来设置 PointerEventData 位置
        eventDataCurrentPosition.position = new Vector2(screenPosition.x, screenPosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        // Any hit counts as over UI, whatever object it lands on.
        return results.Count > 0;
    }

    public bool IsPointerOverUIObject(Canvas canvas, Vector2 screenPosition)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        //使用由鼠标（或触控）位置确定的 2D 矢量来设置 PointerEventData 位置
        eventDataCurrentPosition.position = screenPosition;

        // Only this canvas's raycaster is queried, so UI on other canvases is ignored; the canvas
        // must carry a GraphicRaycaster.
        GraphicRaycaster uiRaycaster = canvas.gameObject.GetComponent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        uiRaycaster.Raycast(eventDataCurrentPosition, results);

        return results.Count > 0;
    }
}
