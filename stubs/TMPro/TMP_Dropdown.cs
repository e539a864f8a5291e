// Plain stand-in for TextMesh Pro's dropdown (TMPro): options, and a value kept within them that raises onValueChanged when it changes.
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
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options => list;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        List<OptionData> list = new List<OptionData>();
        int current;

        public void AddOptions(List<string> options) { foreach (string s in options) list.Add(new OptionData(s)); }
        public void ClearOptions() { list.Clear(); current = 0; }

        /// <summary>
        /// No caption is refreshed here, unlike TMP, where setting the value also updates the shown
        /// text.
        /// </summary>
        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Mathf.Max(0, list.Count - 1));
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }
}
