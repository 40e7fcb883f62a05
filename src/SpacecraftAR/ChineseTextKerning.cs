/*
 * Wraps text by Chinese line-breaking rules, then stretches the wrapped lines to fill their box.
 * WrapText walks the string in runs that may not be split and inserts a newline before a run that
 * would reach maxwidth. When given a ChineseTextKerning, it records each line it ended into that
 * component's list. When the UI mesh is rebuilt, ChineseTextKerning reads those records and moves
 * each character of a recorded line right so the line spans the RectTransform's width. WrapText
 * must therefore run on the same text before the mesh is built, or stale records are applied.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    public struct LineKerningInfo
    {

        /// <summary>
        /// Width summed from glyph advances, excluding the run that was moved to the next line.
        /// </summary>
        public readonly float LineWidth;
        public readonly int StartCharacterIndex;
        /// <summary>
        /// Index in the wrapped string where the inserted newline goes, one past the line's last
        /// character.
        /// </summary>
        public readonly int BreakCharacterIndex;

        public LineKerningInfo(int startCharacterIndex, int breakCharacterIndex, float width)
        {
            this.LineWidth = width;
            this.StartCharacterIndex = startCharacterIndex;
            this.BreakCharacterIndex = breakCharacterIndex;
        }
    }

    public class ChineseTextKerning : BaseMeshEffect
    {

        readonly List<UIVertex> vstream = new List<UIVertex>();
        /// <summary>
        /// Filled by WrapText and read on every mesh rebuild; only lines ended by an inserted break
        /// are stored, so lines ended by an explicit newline and the final line are never
        /// stretched.
        /// </summary>
        readonly List<LineKerningInfo> lines = new List<LineKerningInfo>();

        public List<LineKerningInfo> LineKerningList
        {
            get { return lines; }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            // The code treats the triangle stream as six vertices per character, so character k
            // starts at vertex k × 6.
            vh.GetUIVertexStream(vstream);
            ModifyVertexStream();
            // Cleared before re-adding so the moved vertices replace the old mesh instead of being
            // appended to it.
            vh.Clear();
            vh.AddUIVertexTriangleStream(vstream);
        }

        private void ModifyVertexStream()
        {
            
            float mWidth = (transform as RectTransform).rect.width;

            for (int i = 0; i < lines.Count; i++)
            {
                LineKerningInfo l = lines[i];

                // Lines already as wide as the rect or wider keep their spacing.
                if (l.LineWidth >= mWidth)
                    continue;

                // The remaining space is split evenly over the gaps. For a rect 300 wide, a line
                // 240 wide and characters 0 to 10 (10 gaps), each character moves 6 more than the
                // one before it, and the last one ends at the rect's edge.
                float offset = (mWidth - l.LineWidth) / (l.BreakCharacterIndex - l.StartCharacterIndex - 1);

                // Starts one past the line's first character, which stays in place, and stops
                // before the break index.
                for (int index = l.StartCharacterIndex + 1; index < l.BreakCharacterIndex; index++)
                {
                    // Stops once the character has no vertices in the stream.
                    if (index * 6 >= vstream.Count)
                        break;

                    UIVertex uiVertex = vstream[index * 6];
                    UIVertex uiVertex2 = vstream[index * 6 + 1];
                    UIVertex uiVertex3 = vstream[index * 6 + 2];
                    UIVertex uiVertex4 = vstream[index * 6 + 3];
                    UIVertex uiVertex5 = vstream[index * 6 + 4];
                    UIVertex uiVertex6 = vstream[index * 6 + 5];

                    Vector3 addPos = Vector3.right * offset * (index - l.StartCharacterIndex);
                    uiVertex.position += addPos;
                    uiVertex2.position += addPos;
                    uiVertex3.position += addPos;
                    uiVertex4.position += addPos;
                    uiVertex5.position += addPos;
                    uiVertex6.position += addPos;

                    vstream[index * 6] = uiVertex;
                    vstream[index * 6 + 1] = uiVertex2;
                    vstream[index * 6 + 2] = uiVertex3;
                    vstream[index * 6 + 3] = uiVertex4;
                    vstream[index * 6 + 4] = uiVertex5;
                    vstream[index * 6 + 5] = uiVertex6;
                }
            }
        }
    }

    public static class ChineseTextWrapping
    {
        private static readonly HashSet<char> ProhibitedSOL = new HashSet<char>()
        {
            '!',
            '%',
            ')',
            ',',
            '.',
            ':',
            ';',
            '?',
            ']',
            '}',
            '¢',
            '°',
            '·',
            '’',
            '"',
            '"',
            '†',
            '‡',
            '›',
            '℃',
            '∶',
            '、',
            '。',
            '〃',
            '〆',
            '〕',
            '〗',
            '〞',
            '﹚',
            '﹜',
            '！',
            '＂',
            '％',
            '＇',
            '）',
            '，',
            '．',
            '：',
            '；',
            '？',
            '！',
            '］',
            '｝',
            '～'
        };

        private static readonly HashSet<char> ProhibitedEOL = new HashSet<char>()
        {
            '$',
            '(',
            '£',
            '¥',
            '·',
            '‘',
            '"',
            '〈',
            '《',
            '「',
            '『',
            '【',
            '〔',
            '〖',
            '〝',
            '﹙',
            '﹛',
            '＄',
            '（',
            '．',
            '［',
            '｛',
            '￡',
            '￥',
        };

        public static string WrapText(float maxwidth, Font font, int fontSize, FontStyle fontStyle, string text, ChineseTextKerning kerning)
        {
            // With no kerning component, lines stays null and nothing is recorded; otherwise the
            // previous records are cleared. Both checks use Unity's object truth test.
            var lines = !kerning ? null : kerning.LineKerningList;
            if (kerning) { lines.Clear(); }

            // Glyphs must be in the font texture at this size and style before GetCharacterInfo
            // can report their advances.
            font.RequestCharactersInTexture(text, fontSize, fontStyle);

            int strLength = text.Length;
            var output = new StringBuilder(strLength);
            float lineWidth = 0.0f;
            int i = 0;
            int startIndex = 0;
            while (i < strLength)
            {
                if (text[i] == '\n')
                {
                    output.Append(text[i++]);
                    startIndex = i;
                    lineWidth = 0.0f;
                    continue;
                }

                float wordWidth = 0.0f;
                int j = i;
                bool onlyRun = false;
                // Builds one run that may not be split: it continues while the current character
                // may not end a line, the next may not start one, or both are non-space ASCII. For
                // "hi, yo" the runs are "hi," then " " then "yo".
                while (!onlyRun && i < strLength)
                {
                    char c = text[i];

                    onlyRun = !ProhibitedEOL.Contains(c);

                    if (onlyRun && i < strLength - 1)
                    {
                        char next = text[i + 1];
                        onlyRun = !(ProhibitedSOL.Contains(next) || (c != ' ' && next != ' ' && c < 128 && next < 128));
                    }

                    CharacterInfo info;
                    // Characters the font has no info for add no width.
                    if (font.GetCharacterInfo(c, out info, fontSize, fontStyle))
                    {
                        wordWidth += info.advance;
                    }

                    i++;
                }

                // A run wider than maxwidth by itself is still placed whole on its own line, and
                // that line overflows; at the start of a line it needs no break before it.
                if (output.Length > startIndex && lineWidth + wordWidth >= maxwidth)
                {
                    if (kerning) lines.Add(new LineKerningInfo(startIndex, output.Length, lineWidth));
                    output.Append('\n');
                    startIndex = output.Length;
                    lineWidth = 0.0f;
                }

                // Added after any break, so the moved run becomes the first width of the new line.
                lineWidth += wordWidth;

                while (j < i)
                {
                    output.Append(text[j++]);
                }
            }
            return output.ToString();
        }
    }
}
