// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TMP_InputField: text set on a label
// is printed with its object's name.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                Console.WriteLine($"[{gameObject.name}] {value}");
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
        public int characterLimit { get; set; }
        public SubmitEvent onSubmit = new SubmitEvent();
        public class SubmitEvent : UnityEvent<string> { }
        public void ActivateInputField() { }
    }
}
