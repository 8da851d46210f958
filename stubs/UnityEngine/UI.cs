// Stand-in for UnityEngine.UI (Unity engine): Text, Image, RawImage, Button, Toggle, Dropdown, InputField; values and events, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        /// <summary>
        /// This method does nothing in this stub, unlike Unity, which resizes the RectTransform to
        /// the sprite's pixel size.
        /// </summary>
        public void SetNativeSize()
        {
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool isOnValue;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue != value)
                {
                    isOnValue = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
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

        int valueIndex;
        Text caption;

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        // Unity wires the caption in the scene; when nothing was wired a "Label" child is made for it.
        public Text captionText
        {
            get
            {
                if (caption == null)
                {
                    var label = new GameObject("Label");
                    label.transform.SetParent(transform, false);
                    caption = label.AddComponent<Text>();
                }
                return caption;
            }
        }

        public int value
        {
            get { return valueIndex; }
            set
            {
                if (value == valueIndex || options.Count == 0)
                {
                    return;
                }
                valueIndex = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(valueIndex);
            }
        }

        public void RefreshShownValue()
        {
            captionText.text = valueIndex < options.Count ? options[valueIndex].text : "";
        }

        public void ClearOptions()
        {
            options.Clear();
            valueIndex = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string text in texts)
            {
                options.Add(new OptionData(text));
            }
            RefreshShownValue();
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard = 0,
            Password = 7
        }

        public string text { get; set; } = "";
        public ContentType contentType { get; set; }

        /// <summary>
        /// This method does nothing in this stub, unlike Unity, which rebuilds the shown label from
        /// the current text.
        /// </summary>
        public void ForceLabelUpdate()
        {
        }
    }
}
