// Stand-in for TextMesh Pro (TMPro). Text, colour and font size are stored; nothing is drawn, so
// ForceMeshUpdate does nothing. The preferred size is worked out plainly from the text without its
// rich-text tags: each character is half the font size wide, each line 1.2 times the font size high.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex tags = new Regex("<[^<>]*>");

        private string m_text = "";

        public float fontSize { get; set; } = 36f;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines())
                    longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public virtual float preferredHeight
        {
            get { return m_text.Length == 0 ? 0f : Lines().Length * fontSize * 1.2f; }
        }

        public virtual void ForceMeshUpdate()
        {
        }

        private string[] Lines()
        {
            return tags.Replace(m_text, "").Split('\n');
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation
        {
            None,
            Decimal
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public CharacterValidation characterValidation { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>
        /// The value goes through the field's character validation, as typed text would; a changed
        /// text fires onValueChanged.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string validated = Validate(value ?? "");
                if (m_Text == validated)
                    return;
                m_Text = validated;
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Decimal keeps digits, a leading minus and the first decimal point.</summary>
        private string Validate(string value)
        {
            if (characterValidation == CharacterValidation.None)
                return value;
            var result = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                if ((c >= '0' && c <= '9')
                    || (c == '-' && result.Length == 0)
                    || (c == '.' && result.ToString().IndexOf('.') < 0))
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
