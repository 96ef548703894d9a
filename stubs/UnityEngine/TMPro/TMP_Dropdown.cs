// Stand-in for TMPro.TMP_Dropdown: options and a clamped value that raises onValueChanged on a change.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            // Nothing is drawn, so the image and colour are not kept.
            public OptionData(string text, Sprite image, Color color)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public RectTransform template;
        public TMP_Text captionText;
        public TMP_Text itemText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public List<OptionData> options => m_Options;

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            m_Options.AddRange(newOptions);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        // Writes the chosen option's text to the caption, if there is one.
        public void RefreshShownValue()
        {
            if (captionText == null)
            {
                return;
            }

            captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : string.Empty;
        }

        // With no options the value stays as it is; otherwise it is clamped to the option range.
        private void SetValue(int input, bool sendCallback)
        {
            if (m_Options.Count == 0)
            {
                return;
            }

            int newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (newValue == m_Value)
            {
                return;
            }

            m_Value = newValue;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
