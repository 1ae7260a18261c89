// Stand-in for Unity's UnityEngine.UI.InputField and Dropdown: working as controls, no drawing.
// Setting text / value fires onValueChanged when it changes; typing (from the console driver) runs each
// character through onValidateInput, and ending the edit fires onEndEdit.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Password = 7 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";
        private bool m_Focused;
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private OnValidateInput m_OnValidateInput;

        // As in Unity, a set text goes through onValidateInput a character at a time.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                string v = (value ?? "").Replace("\0", string.Empty);
                if (m_OnValidateInput != null)
                {
                    m_Text = "";
                    for (int i = 0; i < v.Length; i++)
                    {
                        char c = m_OnValidateInput(m_Text, m_Text.Length, v[i]);
                        if (c != '\0') m_Text += c;
                    }
                }
                else m_Text = v;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// Only stored here; in Unity, setting it also applies the matching line type, input type
        /// and character validation.
        /// </summary>
        public ContentType contentType { get; set; } = ContentType.Standard;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        [Obsolete("onValueChange has been renamed to onValueChanged")]
        public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }

        public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

        public bool isFocused { get { return m_Focused; } }

        public void ActivateInputField()
        {
            // Unlike Unity, focus is taken here at once; Unity only flags the field to activate on
            // its next update, and it also needs a text component with a font.
            if (!IsActive() || !IsInteractable()) return;
            m_Focused = true;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// Does nothing here; Unity rebuilds the shown label at once.
        /// </summary>
        public void ForceLabelUpdate() { }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>
        /// Any mouse button focuses here; Unity's handler returns unless it is the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

        // What the keyboard does: focus (which selects all, so the typing replaces it), each character in turn,
        // then the end of the edit.
        internal void TypeText(string typed)
        {
            ActivateInputField();
            if (!m_Focused) return;
            if (m_Text.Length > 0)
            {
                m_Text = "";
                m_OnValueChanged.Invoke(m_Text);
            }
            foreach (char ch in typed ?? "")
            {
                char c = m_OnValidateInput != null ? m_OnValidateInput(m_Text, m_Text.Length, ch) : ch;
                if (c == '\0') continue;
                m_Text += c;
                m_OnValueChanged.Invoke(m_Text);
            }
            DeactivateInputField();
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            internal OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private Text m_CaptionText;
        private readonly List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options.Clear(); if (value != null) m_Options.AddRange(value); RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                // Clamps before comparing. With three options and value 2, setting 10 gives 2 and
                // invokes nothing, while Unity compares first and invokes onValueChanged(2). With
                // no options the value becomes 0 here, while Unity leaves it as it was.
                int v = Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (v < 0) v = 0;
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        internal void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value < m_Options.Count && m_Options[m_Value].text != null ? m_Options[m_Value].text : "";
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }

        public void AddOptions(List<string> options)
        {
            foreach (string s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // The list is not drawn; choosing is setting value.
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }

        public void Show() { }
    }
}
