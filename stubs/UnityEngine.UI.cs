// Stands in for UnityEngine.UI: the UI components the scripts and the scene use.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Color color;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class InputField : MonoBehaviour
    {
        public string text;
    }

    public class Dropdown : MonoBehaviour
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
        public int value;
    }

    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        float current;

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Math.Max(minValue, Math.Min(maxValue, value));
                if (clamped == current)
                    return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Button : MonoBehaviour, ISubmitHandler, IMoveHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public Button selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

        public void OnSubmit(BaseEventData eventData)
        {
            onClick.Invoke();
        }

        public void OnMove(AxisEventData eventData)
        {
            Button next = eventData.moveDir switch
            {
                MoveDirection.Up => selectOnUp,
                MoveDirection.Down => selectOnDown,
                MoveDirection.Left => selectOnLeft,
                MoveDirection.Right => selectOnRight,
                _ => null
            };
            if (next)
                EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }
}
