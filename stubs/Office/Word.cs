// Stand-in for the Word object model (Microsoft.Office.Interop.Word): plain objects that keep what
// is set on them, with only the members this project calls plus what its start and a host need.
// The host side creates documents and windows, edits text, selects and raises the events.
using System;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Host;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A colour as 0x00BBGGRR, or wdColorAutomatic (outside that range) for none set.</summary>
    public enum WdColor { wdColorAutomatic = -16777216 }
    public enum WdSelectionType { wdNoSelection, wdSelectionIP, wdSelectionNormal, wdSelectionShape }
    public enum WdExportFormat { wdExportFormatPDF }

    public delegate void SelectionEventHandler(Selection Sel);
    public delegate void DocumentEventHandler(Document Doc);
    public delegate void DocumentCancelEventHandler(Document Doc, ref bool Cancel);
    public delegate void WindowEventHandler(Document Doc, Window Wn);

    public class Application
    {
        public Application() { Documents = new Documents(this); }
        public Documents Documents { get; private set; }
        public Windows Windows { get; } = new Windows();
        public Window ActiveWindow { get; internal set; }
        public Document ActiveDocument { get { return ActiveWindow == null ? null : ActiveWindow.Document; } }
        public string ActivePrinter { get; set; } = "";
        /// <summary>Nothing to redraw here.</summary>
        public void ScreenRefresh() { }

        public event SelectionEventHandler WindowSelectionChange;
        public event DocumentEventHandler DocumentOpen;
        public event DocumentCancelEventHandler DocumentBeforeClose;
        public event WindowEventHandler WindowActivate;

        // The host's side: each raises its event (the objects below call them as they change).
        public void OnWindowSelectionChange(Selection Sel) { if (WindowSelectionChange != null) WindowSelectionChange(Sel); }
        public void OnDocumentOpen(Document Doc) { if (DocumentOpen != null) DocumentOpen(Doc); }
        /// <summary>Returns true when a handler cancelled the close.</summary>
        public bool OnDocumentBeforeClose(Document Doc)
        {
            bool cancel = false;
            if (DocumentBeforeClose != null) DocumentBeforeClose(Doc, ref cancel);
            return cancel;
        }
        public void OnWindowActivate(Document Doc, Window Wn) { if (WindowActivate != null) WindowActivate(Doc, Wn); }
    }

    public class Documents : OfficeList<Document>
    {
        private readonly Application app;
        private int made;
        internal Documents(Application app) { this.app = app; }

        /// <summary>A new empty document with one window, which becomes the active one.</summary>
        public Document Add() { return Make("Document" + ++made, "", false); }
        /// <summary>Opens the document at the path (its content is not read).</summary>
        public Document Open(string FileName) { return Make(Path.GetFileName(FileName), FileName, true); }

        private Document Make(string name, string fullName, bool opened)
        {
            Document d = new Document(app, name, fullName);
            Items.Add(d);
            Window w = d.NewWindow(false);
            if (opened) app.OnDocumentOpen(d);
            w.Activate();
            return d;
        }
    }

    public class Document
    {
        internal readonly TextStore Story = new TextStore();
        internal Document(Application app, string name, string fullName) { Application = app; Name = name; FullName = fullName; }
        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public Shapes Shapes { get; } = new Shapes();
        public Windows Windows { get; } = new Windows();
        /// <summary>The whole text.</summary>
        public Range Content { get { return new Range(Story, 0, int.MaxValue); } }
        /// <summary>The text from Start to End (0-based character positions).</summary>
        public Range Range(int Start, int End) { return new Range(Story, Start, End); }
        public Characters Characters { get { return Content.Characters; } }
        /// <summary>Page size in points.</summary>
        public float PageWidth { get; set; } = 612;
        public float PageHeight { get; set; } = 792;

        public Window NewWindow() { return NewWindow(true); }
        internal Window NewWindow(bool activate)
        {
            Window w = new Window(this);
            Windows.Items.Add(w);
            Application.Windows.Items.Add(w);
            if (activate) w.Activate();
            return w;
        }

        /// <summary>Exports to a one-page PDF: the text, then the shapes' fills, outlines and text.</summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat)
        {
            PdfPage page = new PdfPage(PageWidth, PageHeight);
            page.Text(72, 72, Story);
            foreach (Shape s in Shapes)
                page.Shape(s.Left, s.Top, s.Width, s.Height, s.Fill, s.Line, s.TextFrame.Store);
            page.Save(OutputFileName);
        }

        /// <summary>Raises DocumentBeforeClose; unless a handler cancels, closes its windows.</summary>
        public void Close()
        {
            if (Application.OnDocumentBeforeClose(this)) return;
            foreach (Window w in Windows) Application.Windows.Items.Remove(w);
            Application.Documents.Items.Remove(this);
            if (Application.ActiveWindow != null && Application.ActiveWindow.Document == this)
            {
                int n = Application.Windows.Count;
                Application.ActiveWindow = null;
                if (n > 0) Application.Windows[n].Activate();
            }
        }
    }

    public class Windows : OfficeList<Window> { }

    public class Window
    {
        internal Window(Document doc) { Document = doc; Selection = new Selection(this); }
        public Application Application { get { return Document.Application; } }
        public Document Document { get; private set; }
        public Selection Selection { get; private set; }
        public float Width { get; set; } = 800;
        public float Height { get; set; } = 600;
        public int Hwnd { get; set; }

        /// <summary>Makes this the active window and raises WindowActivate.</summary>
        public void Activate()
        {
            Application.ActiveWindow = this;
            Application.OnWindowActivate(Document, this);
        }
    }

    /// <summary>What is selected in a window; selecting raises the application's WindowSelectionChange.</summary>
    public class Selection
    {
        private readonly Window window;
        private Range range;
        internal Selection(Window window) { this.window = window; }
        public Application Application { get { return window.Application; } }
        public ShapeRange ShapeRange { get; private set; } = new ShapeRange();
        public WdSelectionType Type
        {
            get
            {
                return ShapeRange.Count > 0 ? WdSelectionType.wdSelectionShape
                    : range == null ? WdSelectionType.wdNoSelection
                    : range.Start == range.End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;
            }
        }
        public string Text { get { return range == null ? "" : range.Text; } }
        public Font Font { get { return range == null ? new Font(new ColorFormat { Parts = () => new ColorFormat[0] }) : range.Font; } }

        /// <summary>Selects text; an empty range is the insertion point.</summary>
        public void Select(Range text) { Set(text, new Shape[0]); }
        public void Select(params Shape[] shapes) { Set(null, shapes); }
        public void Unselect() { Set(null, new Shape[0]); }

        private void Set(Range text, Shape[] shapes)
        {
            range = text;
            ShapeRange = new ShapeRange();
            ShapeRange.Items.AddRange(shapes);
            Application.OnWindowSelectionChange(this);
        }
    }

    public class ShapeRange : OfficeList<Shape> { }

    /// <summary>A run of a story's text, from Start up to End.</summary>
    public class Range
    {
        private readonly TextStore store;
        private readonly int start, end;
        internal Range(TextStore store, int start, int end) { this.store = store; this.start = start; this.end = end; }
        public int End { get { return Math.Min(end, store.Length); } }
        public int Start { get { return Math.Min(start, End); } }
        public string Text { get { return store.Text(Start, End); } set { store.Replace(Start, End, value ?? ""); } }
        public Font Font { get { return new Font(new ColorFormat { Parts = () => store.Span(Start, End) }); } }
        public Characters Characters { get { return new Characters(store, Start, End); } }
    }

    /// <summary>One Range per character.</summary>
    public class Characters : OfficeList<Range>
    {
        internal Characters(TextStore store, int start, int end)
        {
            for (int i = start; i < end; i++) Items.Add(new Range(store, i, i + 1));
        }
    }

    /// <summary>Font of a run: reading gives the first character's colour, writing colours them all.</summary>
    public class Font
    {
        internal Font(ColorFormat color) { Fill = new FillFormat(color); }
        public FillFormat Fill { get; private set; }
        public WdColor Color
        {
            get { return Fill.ForeColor.Type == MsoColorType.msoColorTypeRGB ? (WdColor)Fill.ForeColor.RGB : WdColor.wdColorAutomatic; }
            set
            {
                if (value == WdColor.wdColorAutomatic) Fill.ForeColor.Type = MsoColorType.msoColorTypeScheme;
                else Fill.ForeColor.RGB = (int)value;
            }
        }
    }

    /// <summary>Shapes in stacking order: the first is at the back, ZOrderPosition 1.</summary>
    public class Shapes : OfficeList<Shape>
    {
        private int made;

        /// <summary>Left and Top default to 0; Width and Height (omitted or Type.Missing) to the picture's own size (an EPS bounding box).</summary>
        public Shape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Left = null, object Top = null,
            object Width = null, object Height = null, object Anchor = null)
        {
            float[] size = Picture.Size(FileName);
            Shape s = Add("Picture", Num(Left, 0), Num(Top, 0), Num(Width, size[0]), Num(Height, size[1]));
            s.Fill.Visible = MsoTriState.msoFalse;
            s.Line.Visible = MsoTriState.msoFalse;
            return s;
        }
        /// <summary>A shape with a fill, an outline and an empty text frame.</summary>
        public Shape AddShape(float Left, float Top, float Width, float Height) { return Add("Shape", Left, Top, Width, Height); }

        private static float Num(object v, float otherwise) { return v == null || v == Type.Missing ? otherwise : Convert.ToSingle(v); }
        private Shape Add(string kind, float left, float top, float width, float height)
        {
            Shape s = new Shape { Owner = this, Name = kind + " " + ++made, Left = left, Top = top, Width = width, Height = height };
            Items.Add(s);
            return s;
        }
    }

    public class Shape
    {
        internal Shapes Owner;
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public FillFormat Fill { get; } = new FillFormat();
        public LineFormat Line { get; } = new LineFormat();
        public TextFrame TextFrame { get; } = new TextFrame();
        public MsoTriState HasChart { get; set; } = MsoTriState.msoFalse;
        public int ZOrderPosition { get { return Owner == null ? 0 : Owner.Items.IndexOf(this) + 1; } }

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            int i = ZOrderPosition - 1;
            if (ZOrderCmd == MsoZOrderCmd.msoSendBackward && i > 0)
            {
                Owner.Items.RemoveAt(i);
                Owner.Items.Insert(i - 1, this);
            }
        }
        public void Delete() { if (Owner != null) Owner.Items.Remove(this); Owner = null; }
    }

    public class TextFrame
    {
        internal readonly TextStore Store = new TextStore();
        /// <summary>msoTrue (as int) when the frame holds text.</summary>
        public int HasText { get { return (int)Tri.Of(Store.Length > 0); } }
        public Range TextRange { get { return new Range(Store, 0, int.MaxValue); } }
    }

    /// <summary>A table in the text (not modelled beyond its type).</summary>
    public class Table { }
}
