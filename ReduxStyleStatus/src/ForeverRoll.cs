/*
 * Tracks whether a drag is in progress and forwards begin-drag and end-drag events to single
 * registered callbacks. Update calls the undrag callback on every frame when no drag is under way.
 * Each Add method replaces the previous callback rather than adding another.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class ForeverRoll : MonoBehaviour,IEndDragHandler,IDragHandler,IBeginDragHandler
{
    private Util.NoneParamFunction UnDragStateFuc;
    private Util.NoneParamFunction EndDragFuc;
    private Util.NoneParamFunction BeginDragFuc;

    /// <summary>
    /// True means not dragging; it starts true so the undrag callback runs from the first frame.
    /// </summary>
    private bool isDrag = true;
    public void OnEndDrag(PointerEventData eventData)
    {
        isDrag = true;
        if(EndDragFuc != null)
            EndDragFuc();
    }

    void Update()
    {
        if (isDrag && UnDragStateFuc != null)
        {
            UnDragStateFuc();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag = false;
        if(BeginDragFuc != null)
            BeginDragFuc();
    }

    public void OnDrag(PointerEventData eventData)
    {
        isDrag = false;
    }
    
    public void AddUnDragListener(Util.NoneParamFunction func)
    {
        UnDragStateFuc = func;
    }

    public void AddEndDragListener(Util.NoneParamFunction func)
    {
        EndDragFuc = func;
    }

    public void AddBeginDragListener(Util.NoneParamFunction func)
    {
        BeginDragFuc = func;
    }
}
