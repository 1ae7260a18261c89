// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem, event data and the handler
// interfaces. Plain: there is no pointer; the console driver calls the handlers of a named object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        internal BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left exists in this stub; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// This stub's RaycastResult carries no fields, unlike Unity's, which holds the GameObject that
    /// was hit, the raycaster that hit it, the distance and sorting data.
    /// </summary>
    public struct RaycastResult
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        private GameObject m_Selected;

        // As in Unity: the first enabled EventSystem is current.
        public static EventSystem current
        {
            get { return s_Enabled.Count > 0 ? s_Enabled[0] : null; }
            set
            {
                s_Enabled.Remove(value);
                // Here an EventSystem that is not in the enabled list is still put first. Unity
                // logs an error instead and leaves current as it was when it is given an
                // EventSystem it does not know.
                if (value != null) s_Enabled.Insert(0, value);
            }
        }

        protected void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }

        protected void OnDisable() { s_Enabled.Remove(this); }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        /// <summary>
        /// This is internal here, while Unity's SetSelectedGameObject is public, so code outside
        /// this assembly cannot change the selection.
        /// </summary>
        internal void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }

        // Tells the old selection it is deselected and the new one it is selected, as Unity does.
        internal void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selected == selected) return;
            GameObject old = m_Selected;
            m_Selected = selected;
            BaseEventData data = pointer ?? new BaseEventData(this);
            if (old != null)
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            if (selected != null && m_Selected == selected)
                foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
        }

        // No pointer exists, so it is never over the UI.
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // No raycaster is asked, so the list always comes back empty. Unity fills it with the
            // hits of every active raycaster, sorted.
            raycastResults.Clear();
        }
    }
}
