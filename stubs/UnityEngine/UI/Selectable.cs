// Stands in for Unity's UI module (UnityEngine.UI): the controls. Setting a control's value to a new one raises its
// value-changed event, as in Unity; a Button is pressed through OnPointerClick.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>
        /// Does nothing here; Unity makes this the EventSystem's selected object.
        /// </summary>
        public void Select()
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>
        /// A press: only an active, enabled and interactable button calls its listeners.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && enabled && gameObject.activeInHierarchy)
            {
                onClick.Invoke();
            }
        }
    }

    public class Slider : Selectable
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                // Not clamped here; Unity clamps the value to the slider's minValue..maxValue
                // range.
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private bool _isOn;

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

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        private int _value;

        public int value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public UnityEvent<string> onValueChange = new UnityEvent<string>();
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (_text == value) return;
                _text = value;
                onValueChange.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }
}
