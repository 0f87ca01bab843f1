using System.Collections.Generic;
using System.Linq;
using AlraLio;
using AlroVik.Windows;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;

namespace AlroVik
{
    /// <summary>
    /// Word's part of the start: one colours pane per document window, the selection and the
    /// document's book joined to it, the text update settings, and the export that printing
    /// starts from.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        /// <summary>
        /// True while Word opens a document, so the text scan is skipped then.
        /// </summary>
        public bool JustOpening;
        /// <summary>
        /// Set while the pane is being resized; the pane keeps its minimum width when it ends.
        /// </summary>
        public bool Resizing;
        private bool textSearchEnabled = true;
        private Dictionary<Window, CustomTaskPane> panes = new Dictionary<Window, CustomTaskPane>();

        /// <summary>
        /// "Auto update text": a change of book updates the colours of the text too.
        /// </summary>
        public bool TextSearchEnabled
        {
            get { return textSearchEnabled; }
            set
            {
                textSearchEnabled = value;
                AppSettings.Set("TextSearchEnabled", value);
            }
        }

        private Palettes ActivePalettes
        {
            get { return Palettes.SharedInstance(Application.ActiveDocument); }
        }

        partial void ReadHostSettings()
        {
            textSearchEnabled = (bool)ReadSetting("TextSearchEnabled", true);
        }

        private void JoinHost()
        {
            Application.DocumentOpen += (doc) =>
            {
                JustOpening = true;
                RunLoop.PerformFunctionAsynchronouslyOnMainThread(() => { JustOpening = false; });
            };
            Application.WindowActivate += (doc, window) => { currentTaskPane = PaneFor(window); };
            Application.WindowSelectionChange += (selection) => WordSelectionChangedHandler.WindowSelectionChanged(selection, PaneFor(Application.ActiveWindow));
            Application.DocumentBeforeClose += DocumentClosing;
            foreach (Window window in Application.Windows)
            {
                CustomTaskPane pane = PaneFor(window);
                if (window == Application.ActiveWindow)
                {
                    currentTaskPane = pane;
                }
            }
        }

        /// <summary>
        /// The window's pane, made on first use. The first pane of a document starts it on the
        /// last paper chosen, and from then on a change of book updates the document's colours.
        /// </summary>
        private CustomTaskPane PaneFor(Window window)
        {
            if (window == null)
            {
                return null;
            }
            CustomTaskPane pane;
            if (!panes.TryGetValue(window, out pane))
            {
                Document doc = window.Document;
                if (!panes.Keys.Any(w => w.Document == doc))
                {
                    Palettes palettes = Palettes.SharedInstance(doc);
                    if ((string)ReadSetting("LastPaper", "Coated") == "Uncoated")
                    {
                        palettes.CurrentSpotColorPalette = palettes.UncoatedSpotColorPalette;
                    }
                    palettes.AddDelegate(() => new PresentationUpdater(doc).Update());
                }
                MOTaskPaneView view = new MOTaskPaneView(doc, window);
                view.tsEnabledCheckBox.IsChecked = TextSearchEnabled;
                pane = AddPane(view, window);
                panes[window] = pane;
            }
            return pane;
        }

        private void DocumentClosing(Document doc, ref bool cancel)
        {
            foreach (Window window in panes.Keys.Where(w => w.Document == doc).ToList())
            {
                if (currentTaskPane == panes[window])
                {
                    currentTaskPane = null;
                }
                CustomTaskPanes.Remove(panes[window]);
                panes.Remove(window);
                Palettes.RemoveInstance(doc);
            }
        }

        /// <summary>
        /// Exports the active document as a PDF at the path and gives its name.
        /// </summary>
        private string ExportActiveDocument(string pdfPath)
        {
            Document doc = Application.ActiveDocument;
            doc.ExportAsFixedFormat(pdfPath, WdExportFormat.wdExportFormatPDF);
            return doc.Name;
        }

        public int GetMainWindow()
        {
            return Application.ActiveWindow == null ? 0 : Application.ActiveWindow.Hwnd;
        }
    }
}
