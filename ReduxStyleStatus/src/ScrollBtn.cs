/*
 * Passes pointer press and release on this object to two parameterless callbacks stored by
 * SetContent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollBtn : MonoBehaviour,IPointerDownHandler,IPointerUpHandler
{
    private Utils.Util.NoneParamFunction upCallback;
    private Utils.Util.NoneParamFunction downCallback;
    public void OnPointerDown(PointerEventData eventData)
    {
        downCallback();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        upCallback();
    }

    /// <summary>
    /// Must be called before the first press, since both handlers invoke their callbacks directly.
    /// </summary>
    public void SetContent(Utils.Util.NoneParamFunction _upCallback, Utils.Util.NoneParamFunction _downCallback)
    {
        upCallback = _upCallback;
        downCallback = _downCallback;
    }
}
