// Stand-in for Unity's UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup): working as controls —
// they keep their state and fire their events as Unity does (a click invokes Button.onClick or flips
// Toggle.isOn, which fires onValueChanged and keeps a ToggleGroup to one on); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;
        private bool m_Hover;
        private bool m_Down;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                // Turning it off leaves the control selected here; Unity clears the EventSystem
                // selection when this control is the selected one.
                DoStateTransition(currentSelectionState, false);
            }
        }

        // Unset, it is the graphic on the same object, which the editor assigns when the control is made.
        public Graphic targetGraphic
        {
            get { return m_TargetGraphic != null ? m_TargetGraphic : (m_TargetGraphic = GetComponent<Graphic>()); }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        private SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_Down) return SelectionState.Pressed;
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) return SelectionState.Selected;
                if (m_Hover) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // Not interactable itself, or under a CanvasGroup that is not interactable.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every ancestor is checked on each call; Unity caches this when canvas groups change
            // and stops at a group that ignores parent groups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { DoStateTransition(currentSelectionState, false); }

        public virtual void OnDeselect(BaseEventData eventData) { DoStateTransition(currentSelectionState, false); }

        /// <summary>
        /// Empty here, so no state changes targetGraphic; Unity applies the tint, sprite swap or
        /// animation for the state.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        // Unity leaves a disabled control in its normal state.
        protected virtual void OnDisable()
        {
            InstantClearState();
        }

        protected virtual void InstantClearState()
        {
            m_Hover = false;
            m_Down = false;
            DoStateTransition(currentSelectionState, true);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any button presses it here and the selection is left as is; Unity acts only on the
            // left button and selects an interactable control.
            m_Down = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            m_Down = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_Hover = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_Hover = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        internal void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // In an active group, one turned on turns the others off; the last one on stays on unless
            // the group allows all off.
            if (m_Group != null && m_Group.IsActive() && IsActive())
            {
                // This ToggleGroup has no allowSwitchOff, so it acts as Unity's default of false:
                // turning off the only toggle that is on sets it back on and, with sendCallback,
                // invokes onValueChanged(true).
                if (m_IsOn || !m_Group.AnyTogglesOn())
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        internal void NotifyToggleOn(Toggle toggle) { NotifyToggleOn(toggle, true); }

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            // There is no check that toggle belongs to this group; Unity throws an
            // ArgumentException when it does not.
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != toggle) t.Set(false, sendCallback);
        }

        internal bool AnyTogglesOn()
        {
            foreach (Toggle t in m_Toggles)
                if (t.isOn) return true;
            return false;
        }
    }
}
