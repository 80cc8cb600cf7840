// Stand-in for the TextMesh Pro package: TMP_Dropdown, holding its options and raising onValueChanged when the value changes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// An option carries only text here, unlike TextMesh Pro, whose options also hold an image.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
        public TMP_Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        public void AddOptions(List<string> optionList)
        {
            foreach (var s in optionList)
                options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            // Only the caption text is refreshed here, unlike TextMesh Pro, which also updates the
            // caption image.
            if (captionText != null)
                captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }

        // The option list is never shown here, so there is nothing to hide.
        public void Hide()
        {
        }

        private void Set(int input, bool sendCallback)
        {
            int v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (v == m_Value)
                return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback)
                onValueChanged.Invoke(v);
        }
    }
}
