// Stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown): the controls
// hold their text and values and raise their events; nothing is drawn. Not the real package.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text { get => m_Text; set => SetText(value, true); }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetTextWithoutNotify(string input) => SetText(input, false);
        /// <summary>No-op: there is no label to redraw.</summary>
        public void ForceLabelUpdate() { }

        private void SetText(string value, bool notify)
        {
            value ??= "";
            if (value == m_Text) return;
            m_Text = value;
            if (notify) m_OnValueChanged.Invoke(value);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>The chosen option's index, kept within -1 (nothing shown) and the last option.</summary>
        public int value { get => m_Value; set => SetValue(value, true); }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);
        /// <summary>No-op: there is no caption to redraw.</summary>
        public void RefreshShownValue() { }

        private void SetValue(int input, bool notify)
        {
            if (m_Options.Count == 0) return;
            // The lower bound here is always -1, so any negative input selects nothing.
            // TextMeshPro's dropdown clamps to 0 unless it has a placeholder, and it compares the
            // new value with the current one before clamping.
            int v = Mathf.Clamp(input, -1, m_Options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
    }
}
