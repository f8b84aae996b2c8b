// Stand-in for UnityEngine.UI's Button, Toggle and ScrollRect: a click is onClick.Invoke(); a
// toggle raises onValueChanged when isOn changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : MonoBehaviour
    {
        private bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public class ToggleEvent : UnityEvent<bool> { }

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}
