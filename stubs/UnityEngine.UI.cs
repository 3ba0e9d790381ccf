// Stand-in for Unity's UI and TextMesh Pro components and the in-game code editor asset (not those
// packages): the members that src/ calls. A change of a shown text or slider prints a line.
using System;

namespace UnityEngine.UI
{
    /// <summary>The value stays within 0..maxValue.</summary>
    public class Slider : Component
    {
        float max = 1, current;

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get => current;
            set
            {
                float clamped = Math.Clamp(value, 0, max);
                if (clamped == current) return;
                current = clamped;
                Engine.Render(gameObject, current + "/" + max);
            }
        }
    }

    public class Button : Component
    {
        public bool interactable = true;
        public Action onClick;

        /// <summary>Host: a click, which does nothing while the button is not interactable.</summary>
        public void Press()
        {
            if (interactable && gameObject.activeSelf) onClick?.Invoke();
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        string shown = "";

        public string text
        {
            get => shown;
            set
            {
                if (value == shown) return;
                shown = value;
                UnityEngine.Engine.Render(gameObject, value);
            }
        }
    }

    public class TMP_InputField : TMP_Text { }
}

namespace InGameTextEditor
{
    public class TextEditor : UnityEngine.Component
    {
        public string Text = "";
    }
}
