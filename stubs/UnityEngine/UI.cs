// Stand-in for Unity's engine API: the UI and TextMeshPro components that the scripts use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class RawImage : Graphic
    {
    }

    public class Button : Component
    {
    }

    public class Toggle : Component
    {
        public bool isOn;
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";

        // Measured from the text: 10 units a character and 20 a line.
        public Bounds textBounds
        {
            get
            {
                string[] lines = text.Split('\n');
                return new Bounds(Vector3.zero, new Vector3(10 * lines.Max(l => l.Length), 20 * lines.Length, 0));
            }
        }

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Component
    {
        public string text = "";
        public bool isFocused;
        public Graphic placeholder;
    }

    public class TMP_Dropdown : Component
    {
        public List<string> options = new List<string>();
        public TMP_Text captionText;
        int shown;

        // Setting the value shows that option in the caption, as Unity's dropdown does.
        public int value
        {
            get { return shown; }
            set
            {
                shown = System.Math.Max(0, System.Math.Min(value, options.Count - 1));
                captionText.text = options.Count > 0 ? options[shown] : "";
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<string> names)
        {
            options.AddRange(names);
            value = shown;
        }
    }
}
