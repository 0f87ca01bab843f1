using System.Collections.Generic;
using System.Linq;
using AlroVik.Windows;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

namespace AlroVik
{
    /// <summary>
    /// PowerPoint's part of the start: one colours pane per document window, the selection and
    /// the presentation's book joined to it, and the export that printing starts from.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        private Dictionary<DocumentWindow, CustomTaskPane> panes = new Dictionary<DocumentWindow, CustomTaskPane>();

        private Palettes ActivePalettes
        {
            get { return Palettes.SharedInstance(Application.ActivePresentation); }
        }

        private void JoinHost()
        {
            Application.WindowActivate += (pres, window) => { currentTaskPane = PaneFor(window); };
            Application.WindowSelectionChange += (selection) => PowerPointSelectionChangedHandler.WindowSelectionChanged(selection, PaneFor(Application.ActiveWindow));
            Application.PresentationClose += PresentationClosed;
            foreach (DocumentWindow window in Application.Windows)
            {
                CustomTaskPane pane = PaneFor(window);
                if (window == Application.ActiveWindow)
                {
                    currentTaskPane = pane;
                }
            }
        }

        /// <summary>
        /// The window's pane, made on first use. The first pane of a presentation starts it on the
        /// last paper chosen, and from then on a change of book recolours the presentation.
        /// </summary>
        private CustomTaskPane PaneFor(DocumentWindow window)
        {
            if (window == null)
            {
                return null;
            }
            CustomTaskPane pane;
            if (!panes.TryGetValue(window, out pane))
            {
                Presentation pres = window.Presentation;
                if (!panes.Keys.Any(w => w.Presentation == pres))
                {
                    Palettes palettes = Palettes.SharedInstance(pres);
                    if ((string)ReadSetting("LastPaper", "Coated") == "Uncoated")
                    {
                        palettes.CurrentSpotColorPalette = palettes.UncoatedSpotColorPalette;
                    }
                    palettes.AddDelegate(() => new PresentationUpdater(pres).Update());
                }
                pane = AddPane(new MOTaskPaneView(pres, window), window);
                panes[window] = pane;
            }
            return pane;
        }

        private void PresentationClosed(Presentation pres)
        {
            foreach (DocumentWindow window in panes.Keys.Where(w => w.Presentation == pres).ToList())
            {
                if (currentTaskPane == panes[window])
                {
                    currentTaskPane = null;
                }
                CustomTaskPanes.Remove(panes[window]);
                panes.Remove(window);
                Palettes.RemoveInstance(pres);
            }
        }

        /// <summary>
        /// Saves the active presentation as a PDF at the path and gives its name.
        /// </summary>
        private string ExportActiveDocument(string pdfPath)
        {
            Presentation pres = Application.ActivePresentation;
            pres.SaveAs(pdfPath, PpSaveAsFileType.ppSaveAsPDF);
            return pres.Name;
        }

        public int GetMainWindow()
        {
            return Application.HWND;
        }
    }
}
