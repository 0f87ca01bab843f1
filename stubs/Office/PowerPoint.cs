// Stand-in for the PowerPoint object model (Microsoft.Office.Interop.PowerPoint): plain objects that
// keep what is set on them, with only the members this project calls plus what its start and a
// host need. The host side creates presentations and windows, selects and raises the events.
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Host;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Everything here lives in memory, and the Application's events run synchronously inside the
    /// calls that cause them. Presentations.Add and Open raise WindowActivate before they return.
    /// Presentation.Close raises PresentationClose while the presentation is still listed, and then
    /// activates the last remaining window. Each Selection.Select or Unselect raises
    /// WindowSelectionChange.
    /// </summary>
    public enum PpSelectionType { ppSelectionNone, ppSelectionShapes, ppSelectionText }
    public enum PpSaveAsFileType { ppSaveAsPDF }

    public delegate void SelectionEventHandler(Selection Sel);
    public delegate void PresentationEventHandler(Presentation Pres);
    public delegate void WindowEventHandler(Presentation Pres, DocumentWindow Wn);

    public class Application
    {
        public Application() { Presentations = new Presentations(this); }
        public Presentations Presentations { get; private set; }
        public DocumentWindows Windows { get; } = new DocumentWindows();
        public DocumentWindow ActiveWindow { get; internal set; }
        public Presentation ActivePresentation { get { return ActiveWindow == null ? null : ActiveWindow.Presentation; } }
        /// <summary>The main window's handle, as the host gives it.</summary>
        public int HWND { get; set; }

        public event SelectionEventHandler WindowSelectionChange;
        public event PresentationEventHandler PresentationClose;
        public event WindowEventHandler WindowActivate;

        // The host's side: each raises its event (the objects below call them as they change).
        public void OnWindowSelectionChange(Selection Sel) { if (WindowSelectionChange != null) WindowSelectionChange(Sel); }
        public void OnPresentationClose(Presentation Pres) { if (PresentationClose != null) PresentationClose(Pres); }
        public void OnWindowActivate(Presentation Pres, DocumentWindow Wn) { if (WindowActivate != null) WindowActivate(Pres, Wn); }
    }

    public class Presentations : OfficeList<Presentation>
    {
        private readonly Application app;
        private int made;
        internal Presentations(Application app) { this.app = app; }

        /// <summary>A new presentation with one slide and one window, which becomes the active one.</summary>
        public Presentation Add() { return Make("Presentation" + ++made, ""); }
        /// <summary>Opens the presentation at the path (its content is not read).</summary>
        public Presentation Open(string FileName) { return Make(Path.GetFileName(FileName), FileName); }

        private Presentation Make(string name, string fullName)
        {
            Presentation p = new Presentation(app, name, fullName);
            Items.Add(p);
            DocumentWindow w = p.NewWindow(false);
            w.Activate();
            return p;
        }
    }

    public class Presentation
    {
        internal Presentation(Application app, string name, string fullName)
        {
            Application = app;
            Name = name;
            FullName = fullName;
            Designs.Items.Add(new Design());
            Slides = new Slides();
            // A new presentation starts with one blank slide here, unlike PowerPoint, whose
            // Presentations.Add gives a presentation with no slides.
            Slides.Add();
        }
        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public Slides Slides { get; private set; }
        public OfficeList<Design> Designs { get; } = new OfficeList<Design>();
        public Master SlideMaster { get { return Designs[1].SlideMaster; } }
        public Master TitleMaster { get; private set; }
        public MsoTriState HasTitleMaster { get { return Tri.Of(TitleMaster != null); } }
        public PrintOptions PrintOptions { get; } = new PrintOptions();
        public DocumentWindows Windows { get; } = new DocumentWindows();
        /// <summary>Slide size in points.</summary>
        public float SlideWidth { get; set; } = 720;
        public float SlideHeight { get; set; } = 540;

        public Master AddTitleMaster() { return TitleMaster = new Master(Designs[1]); }

        public DocumentWindow NewWindow() { return NewWindow(true); }
        internal DocumentWindow NewWindow(bool activate)
        {
            DocumentWindow w = new DocumentWindow(this);
            Windows.Items.Add(w);
            Application.Windows.Items.Add(w);
            if (activate) w.Activate();
            return w;
        }

        /// <summary>Exports the first slide as a one-page PDF: shapes' fills, outlines and text.</summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat)
        {
            PdfPage page = new PdfPage(SlideWidth, SlideHeight);
            // Only the first slide is drawn, unlike PowerPoint's PDF export, which writes a page
            // for every slide.
            if (Slides.Count > 0)
                foreach (Shape s in Slides[1].Shapes)
                    page.Shape(s.Left, s.Top, s.Width, s.Height, s.Fill, s.Line, s.TextFrame == null ? null : s.TextFrame.Store);
            page.Save(FileName);
        }

        /// <summary>Raises PresentationClose, then closes its windows.</summary>
        public void Close()
        {
            Application.OnPresentationClose(this);
            foreach (DocumentWindow w in Windows) Application.Windows.Items.Remove(w);
            Application.Presentations.Items.Remove(this);
            if (Application.ActiveWindow != null && Application.ActiveWindow.Presentation == this)
            {
                int n = Application.Windows.Count;
                Application.ActiveWindow = null;
                if (n > 0) Application.Windows[n].Activate();
            }
        }
    }

    public class PrintOptions
    {
        public string ActivePrinter { get; set; } = "";
    }

    public class DocumentWindows : OfficeList<DocumentWindow> { }

    public class DocumentWindow
    {
        internal DocumentWindow(Presentation pres)
        {
            Presentation = pres;
            Selection = new Selection(this);
            View = new View { Slide = pres.Slides.Count > 0 ? pres.Slides[1] : null };
        }
        public Application Application { get { return Presentation.Application; } }
        public Presentation Presentation { get; private set; }
        public Selection Selection { get; private set; }
        public View View { get; private set; }
        public float Width { get; set; } = 960;
        public float Height { get; set; } = 540;

        /// <summary>Makes this the active window and raises WindowActivate.</summary>
        public void Activate()
        {
            Application.ActiveWindow = this;
            Application.OnWindowActivate(Presentation, this);
        }
    }

    public class View
    {
        /// <summary>The slide shown in the window.</summary>
        public object Slide { get; set; }
    }

    /// <summary>What is selected in a window; selecting raises the application's WindowSelectionChange.</summary>
    public class Selection
    {
        private readonly DocumentWindow window;
        internal Selection(DocumentWindow window) { this.window = window; }
        public Application Application { get { return window.Application; } }
        public PpSelectionType Type { get; private set; }
        public ShapeRange ShapeRange { get; private set; } = new ShapeRange();
        public TextRange TextRange { get; private set; }

        public void Select(params Shape[] shapes)
        {
            Set(shapes.Length > 0 ? PpSelectionType.ppSelectionShapes : PpSelectionType.ppSelectionNone, shapes, null);
        }
        /// <summary>Selects text; an empty range is the caret in that text frame.</summary>
        public void Select(TextRange text)
        {
            Set(PpSelectionType.ppSelectionText, new[] { (Shape)((TextFrame)text.Parent).Parent }, text);
        }
        public void Unselect() { Set(PpSelectionType.ppSelectionNone, new Shape[0], null); }

        private void Set(PpSelectionType type, Shape[] shapes, TextRange text)
        {
            Type = type;
            ShapeRange = new ShapeRange();
            ShapeRange.Items.AddRange(shapes);
            TextRange = text;
            Application.OnWindowSelectionChange(this);
        }
    }

    public class ShapeRange : OfficeList<Shape> { }

    /// <summary>
    /// Add here takes no index or layout and only appends, unlike PowerPoint's Slides.Add(Index,
    /// Layout), which inserts at the given index.
    /// </summary>
    public class Slides : OfficeList<Slide>
    {
        /// <summary>Adds a slide at the end.</summary>
        public Slide Add() { Slide s = new Slide(); Items.Add(s); return s; }
    }

    public class Slide
    {
        public Shapes Shapes { get; } = new Shapes();
    }

    public class Design
    {
        public Design() { SlideMaster = new Master(this); }
        public Master SlideMaster { get; private set; }
    }

    public class Master
    {
        internal Master(Design design) { Design = design; }
        public Design Design { get; private set; }
        public Shapes Shapes { get; } = new Shapes();
    }

    /// <summary>Shapes in stacking order: the first is at the back, ZOrderPosition 1.</summary>
    public class Shapes : OfficeList<Shape>
    {
        /// <summary>Width or height -1 takes the picture's own size (an EPS bounding box).</summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            // Only an EPS bounding box yields a size here. Any other picture given without Width
            // and Height comes out 0 by 0, unlike PowerPoint, which uses the image's own size.
            float[] size = Picture.Size(FileName);
            Shape s = Add(new Shape { Left = Left, Top = Top, Width = Width < 0 ? size[0] : Width, Height = Height < 0 ? size[1] : Height });
            s.Fill.Visible = MsoTriState.msoFalse;
            s.Line.Visible = MsoTriState.msoFalse;
            return s;
        }
        /// <summary>A shape with a fill, an outline and an empty text frame.</summary>
        public Shape AddShape(float Left, float Top, float Width, float Height)
        {
            // PowerPoint's AddShape also takes an autoshape type as its first argument; this one
            // has no such argument.
            Shape s = Add(new Shape { Left = Left, Top = Top, Width = Width, Height = Height });
            s.TextFrame = new TextFrame(s);
            return s;
        }
        public Shape AddTable(int NumRows, int NumColumns, float Left, float Top, float Width, float Height)
        {
            Shape s = Add(new Shape { Left = Left, Top = Top, Width = Width, Height = Height });
            s.Table = new Table(NumRows, NumColumns);
            return s;
        }
        private Shape Add(Shape s) { s.Owner = this; Items.Add(s); return s; }
    }

    public class Shape
    {
        internal Shapes Owner;
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public FillFormat Fill { get; } = new FillFormat();
        public LineFormat Line { get; } = new LineFormat();
        public TextFrame TextFrame { get; internal set; }
        public MsoTriState HasTextFrame { get { return Tri.Of(TextFrame != null); } }
        public Table Table { get; internal set; }
        public MsoTriState HasTable { get { return Tri.Of(Table != null); } }
        public MsoTriState HasChart { get; set; } = MsoTriState.msoFalse;
        public Tags Tags { get; } = new Tags();
        public int ZOrderPosition { get { return Owner == null ? 0 : Owner.Items.IndexOf(this) + 1; } }

        /// <summary>
        /// Only msoSendBackward moves the shape here, and every other command is ignored, unlike
        /// PowerPoint, which also brings a shape forward or to the front or back.
        /// </summary>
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

    public class Tags
    {
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        /// <summary>The value, or "" when there is no such tag.</summary>
        public string this[string Name] { get { string v; return tags.TryGetValue(Name, out v) ? v : ""; } }
        public void Add(string Name, string Value) { tags[Name] = Value; }
    }

    public class TextFrame
    {
        internal readonly TextStore Store = new TextStore();
        internal TextFrame(Shape shape) { Parent = shape; }
        /// <summary>The shape holding the frame.</summary>
        public object Parent { get; private set; }
        public TextRange TextRange { get { return new TextRange(this, 0, int.MaxValue); } }
    }

    /// <summary>A run of a frame's text; Count is its number of characters.</summary>
    public class TextRange
    {
        private readonly TextFrame frame;
        private readonly int start, length;
        internal TextRange(TextFrame frame, int start, int length) { this.frame = frame; this.start = start; this.length = length; }
        private int E { get { return (int)System.Math.Min((long)start + length, frame.Store.Length); } }
        private int S { get { return System.Math.Min(start, E); } }

        /// <summary>The text frame.</summary>
        public object Parent { get { return frame; } }
        public int Count { get { return E - S; } }
        public string Text { get { return frame.Store.Text(S, E); } set { frame.Store.Replace(S, E, value ?? ""); } }
        public Font Font { get { return new Font(new ColorFormat { Parts = () => frame.Store.Span(S, E) }); } }
        /// <summary>Part of this run, from the 1-based Start.</summary>
        public TextRange Characters(int Start, int Length) { return new TextRange(frame, S + Start - 1, Length); }
    }

    public class Font
    {
        internal Font(ColorFormat color) { Color = color; }
        public ColorFormat Color { get; private set; }
    }

    public class Table
    {
        internal Table(int rows, int columns)
        {
            for (int c = 0; c < columns; c++)
            {
                Column col = new Column();
                for (int r = 0; r < rows; r++)
                {
                    Shape s = new Shape();
                    s.TextFrame = new TextFrame(s);
                    col.Cells.Items.Add(new Cell { Shape = s });
                }
                Columns.Items.Add(col);
            }
        }
        public OfficeList<Column> Columns { get; } = new OfficeList<Column>();
        public TableBackground Background { get; } = new TableBackground();
    }

    public class TableBackground
    {
        public FillFormat Fill { get; } = new FillFormat();
    }

    public class Column
    {
        public OfficeList<Cell> Cells { get; } = new OfficeList<Cell>();
    }

    public class Cell
    {
        /// <summary>Set by the host for the cells that are selected.</summary>
        public bool Selected { get; set; }
        public Shape Shape { get; internal set; }
    }
}
