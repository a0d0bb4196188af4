// Stand-in for UnityEngine.UI.Dropdown (Unity UI): options and the chosen index, raising onValueChanged on change.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [SerializeField] int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                // With no options this sets 0 and may fire, whereas Unity returns unchanged; no
                // caption is refreshed here.
                int input = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value == input) return;
                m_Value = input;
                onValueChanged.Invoke(m_Value);
            }
        }
    }
}
