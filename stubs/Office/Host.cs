// Stand-in for the PowerPoint and Word hosts: what their documents do inside the host, namely
// the text they keep colour by colour, the natural size of an inserted picture and the export of
// a document to a one-page PDF. Internal to the stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Office.Core;

namespace Microsoft.Office.Host
{
    internal static class Tri
    {
        internal static MsoTriState Of(bool b) { return b ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
    }

    /// <summary>A text story: its characters, each with its own colour.</summary>
    internal class TextStore
    {
        private readonly List<char> chars = new List<char>();
        private readonly List<ColorFormat> colors = new List<ColorFormat>();
        internal int Length { get { return chars.Count; } }
        internal char this[int i] { get { return chars[i]; } }
        internal ColorFormat ColorAt(int i) { return colors[i]; }
        internal string Text(int s, int e) { return new string(chars.GetRange(s, e - s).ToArray()); }
        internal IList<ColorFormat> Span(int s, int e) { return colors.GetRange(s, e - s); }

        /// <summary>New characters take the colour of the first one they replace (or the one before).</summary>
        internal void Replace(int s, int e, string text)
        {
            ColorFormat like = s < colors.Count ? colors[s] : s > 0 ? colors[s - 1] : new ColorFormat();
            chars.RemoveRange(s, e - s);
            colors.RemoveRange(s, e - s);
            for (int i = 0; i < text.Length; i++)
            {
                chars.Insert(s + i, text[i]);
                colors.Insert(s + i, like.Copy());
            }
        }
    }

    internal static class Picture
    {
        /// <summary>Width and height in points from an EPS bounding box; 0 when the file gives none.</summary>
        internal static float[] Size(string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException("Picture not found", file);
            int n = 0;
            foreach (string line in File.ReadLines(file, Encoding.GetEncoding(28591)))
            {
                if (line.StartsWith("%%BoundingBox:"))
                {
                    string[] p = line.Substring(14).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    float[] v = new float[4];
                    int ok = 0;
                    for (int i = 0; i < p.Length && i < 4; i++)
                        if (float.TryParse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) ok++;
                    if (ok == 4) return new[] { v[2] - v[0], v[3] - v[1] };
                }
                if (++n > 64) break;
            }
            return new float[] { 0, 0 };
        }
    }

    /// <summary>One PDF page, drawn with top-left coordinates in points as Office gives them.</summary>
    internal class PdfPage
    {
        private readonly float width, height;
        private readonly StringBuilder content = new StringBuilder();
        internal PdfPage(float width, float height) { this.width = width; this.height = height; }

        private static string N(double v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
        private static string Rgb(ColorFormat c)
        {
            int bgr = c.Type == MsoColorType.msoColorTypeRGB ? c.RGB : 0;
            return N((bgr & 0xFF) / 255.0) + " " + N(((bgr >> 8) & 0xFF) / 255.0) + " " + N(((bgr >> 16) & 0xFF) / 255.0);
        }

        // Theme colours are not modelled, so only explicit RGB fills and outlines are drawn.
        private static bool Drawn(MsoTriState visible, ColorFormat c) { return visible == MsoTriState.msoTrue && c.Type == MsoColorType.msoColorTypeRGB; }

        /// <summary>A shape: its visible fill and outline, then its text.</summary>
        internal void Shape(float left, float top, float w, float h, FillFormat fill, LineFormat line, TextStore text)
        {
            string box = N(left) + " " + N(height - top - h) + " " + N(w) + " " + N(h) + " re ";
            if (Drawn(fill.Visible, fill.ForeColor)) content.Append(Rgb(fill.ForeColor) + " rg " + box + "f\n");
            if (Drawn(line.Visible, line.ForeColor)) content.Append(Rgb(line.ForeColor) + " RG " + box + "S\n");
            if (text != null) Text(left + 4, top + 4, text);
        }

        /// <summary>Text in 12 pt lines, each run in its characters' colour (black unless RGB).</summary>
        internal void Text(float left, float top, TextStore text)
        {
            if (text.Length == 0) return;
            float y = height - top - 12;
            content.Append("BT /F1 12 Tf " + N(left) + " " + N(y) + " Td ");
            string color = null;
            StringBuilder run = new StringBuilder();
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : '\n';
                string c = i < text.Length ? Rgb(text.ColorAt(i)) : null;
                if (run.Length > 0 && (ch == '\r' || ch == '\n' || c != color))
                {
                    content.Append(color + " rg (" + run + ") Tj ");
                    run.Clear();
                }
                if (ch == '\r' || ch == '\n')
                {
                    if (i < text.Length) content.Append("0 -14 Td ");
                    continue;
                }
                color = c;
                run.Append(ch == '(' || ch == ')' || ch == '\\' ? "\\" + ch : ch > 0xFF ? "?" : ch.ToString());
            }
            content.Append("ET\n");
        }

        internal void Save(string path)
        {
            string[] objs =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(width) + " " + N(height) + "] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "endstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.GetEncoding(28591).GetBytes(pdf.ToString()));
        }
    }
}
