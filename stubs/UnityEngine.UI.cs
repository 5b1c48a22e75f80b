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

    // An up or down move selects the neighbour in that direction.
    public class Selectable : MonoBehaviour, IMoveHandler
    {
        public Selectable selectOnUp, selectOnDown;

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            // Left and right select nothing here; Unity's Selectable also navigates sideways.
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    next = selectOnUp;
                    break;
                case MoveDirection.Down:
                    next = selectOnDown;
                    break;
            }
            if (next)
            {
                EventSystem.current.SetSelectedGameObject(next.gameObject);
            }
        }
    }

    // Left and right moves step the value by one.
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        float current;

        public float value
        {
            get
            {
                return current;
            }
            set
            {
                float clamped = Math.Max(minValue, Math.Min(maxValue, value));
                if (clamped == current)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right)
            {
                // Always a step of one; Unity's Slider steps one only with whole numbers,
                // otherwise a tenth of the range, such as 0.1 from 0 to 1.
                value += eventData.moveDir == MoveDirection.Left ? -1 : 1;
            }
            else
            {
                base.OnMove(eventData);
            }
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnSubmit(BaseEventData eventData)
        {
            onClick.Invoke();
        }
    }
}
