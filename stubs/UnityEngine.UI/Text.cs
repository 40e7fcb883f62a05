// Stand-in for Unity's uGUI Text (UnityEngine.UI) with UnityEngine.Font and CharacterInfo: left-aligned lines from '\n'
// and, when wrapping, greedy word wrap at the rect width; a font's advance is its size for CJK, half of it otherwise.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance;
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        /// <summary>
        /// Always succeeds with the fixed advance, while Unity's returns false for characters not
        /// yet requested and takes advances from the glyphs.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            info = new CharacterInfo { advance = Advance(ch, size) };
            return true;
        }

        internal static int Advance(char ch, int size) => ch >= 0x2E80 ? size : size / 2;
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return m_Text; }
            // Always dirty, even for the same text, while Unity's setter returns early when the
            // string is unchanged.
            set { m_Text = value ?? ""; SetVerticesDirty(); }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; SetAllDirty(); }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; SetVerticesDirty(); }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; SetVerticesDirty(); }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; SetVerticesDirty(); }
        }

        /// <summary>
        /// Line count times fontSize, while Unity's preferredHeight measures with the font's own
        /// line height and lineSpacing.
        /// </summary>
        public float preferredHeight => Layout(null) * m_FontSize;

        float Advance(char c)
        {
            return m_Font != null && m_Font.GetCharacterInfo(c, out CharacterInfo info, m_FontSize, m_FontStyle)
                ? info.advance : Font.Advance(c, m_FontSize);
        }

        // Places each character (x from the left edge, y = its line number); returns the number of lines.
        int Layout(List<Vector2> places)
        {
            // Rich-text tags are laid out as plain characters here, while Unity's Text hides them
            // when rich text is on.
            string s = m_Text ?? "";
            float width = m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null
                ? rectTransform.rect.width : float.MaxValue;
            int line = 0, i = 0;
            float x = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\n')
                {
                    places?.Add(new Vector2(x, line));
                    line++;
                    x = 0;
                    i++;
                    continue;
                }
                int end = i + 1;
                while (c != ' ' && end < s.Length && s[end] != ' ' && s[end] != '\n')
                {
                    end++;
                }
                float w = 0;
                for (int k = i; k < end; k++)
                {
                    w += Advance(s[k]);
                }
                if (c != ' ' && x > 0 && x + w > width)
                {
                    line++;
                    x = 0;
                }
                for (; i < end; i++)
                {
                    places?.Add(new Vector2(x, line));
                    x += Advance(s[i]);
                }
            }
            return s.Length == 0 ? 0 : line + 1;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var places = new List<Vector2>();
            Layout(places);
            Rect r = LocalRect;
            string s = m_Text ?? "";
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\n')
                {
                    float x = r.x + places[i].x, top = r.y + r.height - places[i].y * m_FontSize;
                    AddQuad(vh, x, top - m_FontSize, x + Advance(s[i]), top, color);
                }
            }
        }
    }
}
