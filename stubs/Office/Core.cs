// Stand-in for the Office shared library (Microsoft.Office.Core): the enums and the colour, fill and
// line formats that PowerPoint and Word objects share. Written from this project's callers only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoFalse = 0, msoTrue = -1 }
    /// <summary>Scheme: a theme or automatic colour, not an explicit RGB value.</summary>
    public enum MsoColorType { msoColorTypeRGB = 1, msoColorTypeScheme = 2 }
    public enum MsoLineStyle { msoLineStyleMixed = -2, msoLineSingle = 1 }
    public enum MsoZOrderCmd { msoSendBackward = 3 }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft, msoCTPDockPositionTop, msoCTPDockPositionRight, msoCTPDockPositionBottom, msoCTPDockPositionFloating }
    public enum RibbonControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }

    /// <summary>
    /// A colour as Office keeps it: RGB holds 0x00BBGGRR. A text range's colour is a view over
    /// its characters: reading gives the first character's, writing sets them all.
    /// </summary>
    public class ColorFormat
    {
        private int rgb;
        private float tint;
        private MsoColorType type = MsoColorType.msoColorTypeScheme;
        internal Func<IList<ColorFormat>> Parts;

        private ColorFormat Get()
        {
            IList<ColorFormat> p = Parts == null ? null : Parts();
            return p == null || p.Count == 0 ? this : p[0];
        }
        private void Set(Action<ColorFormat> a)
        {
            if (Parts == null) a(this);
            else foreach (ColorFormat c in Parts()) a(c);
        }
        internal ColorFormat Copy() { ColorFormat g = Get(); return new ColorFormat { rgb = g.rgb, tint = g.tint, type = g.type }; }

        public int RGB { get { return Get().rgb; } set { Set(c => { c.rgb = value; c.type = MsoColorType.msoColorTypeRGB; }); } }
        public float TintAndShade { get { return Get().tint; } set { Set(c => c.tint = value); } }
        public MsoColorType Type { get { return Get().type; } set { Set(c => c.type = value); } }
    }

    public class FillFormat
    {
        public FillFormat() : this(new ColorFormat()) { }
        internal FillFormat(ColorFormat fore) { ForeColor = fore; }
        public ColorFormat ForeColor { get; private set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        /// <summary>Makes the fill one uniform, visible colour.</summary>
        public void Solid() { Visible = MsoTriState.msoTrue; }
    }

    public class LineFormat
    {
        public ColorFormat ForeColor { get; } = new ColorFormat();
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public MsoLineStyle Style { get; set; } = MsoLineStyle.msoLineSingle;
    }

    /// <summary>An Office collection: indexed from 1, iterated with foreach.</summary>
    public class OfficeList<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index - 1]; } }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }
}
