// Stand-in for UnityEngine.UI.Slider: clamps to min and max, rounds with wholeNumbers, raises onValueChanged on a change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// These are kept but never moved. Unity's slider repositions fillRect and handleRect on
        /// every value change; this stub does not.
        /// </summary>
        public RectTransform fillRect;
        public RectTransform handleRect;
        public SliderEvent onValueChanged = new SliderEvent();

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        // Changing the range or wholeNumbers re-clamps the value, which raises onValueChanged if it moves.
        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers != value)
                {
                    m_WholeNumbers = value;
                    Set(m_Value, true);
                }
            }
        }

        public float value
        {
            get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = (float)Math.Round(newValue);
            }

            if (m_Value == newValue)
            {
                return;
            }

            m_Value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
