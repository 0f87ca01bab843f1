// Word's part, and no more: what Word and its VSTO runtime do for the add-in, over the Office
// stand-in. It opens a document in a window, creates ThisAddIn as the runtime would and raises
// Startup, then types and selects some text, clicks the ribbon button and raises Shutdown.
// Under Mono it stops where WPF is first needed (the licence dialog on first run, or the task pane).
using System;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace WordHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application app = new Application();
            Document doc = app.Documents.Add();
            Console.WriteLine("Word: " + doc.Name + " open in " + app.Windows.Count + " window");

            Factory factory = new Factory();
            AlroVik.ThisAddIn addIn = new AlroVik.ThisAddIn(factory, app);
            RibbonBase ribbon = factory.GetRibbonFactory().Ribbons[0];
            ribbon.PerformLoad();
            addIn.OnStartup();
            Console.WriteLine("Startup: add-in " + (addIn.PrivoTecPrintingEnabled ? "enabled" : "disabled") + ", " + factory.GetRibbonFactory().Ribbons.Count + " ribbon");

            doc.Content.Text = "ZENVIRA Office";
            app.ActiveWindow.Selection.Select(doc.Range(0, 7));
            Console.WriteLine("Selection change: \"" + app.ActiveWindow.Selection.Text + "\" selected");

            ((RibbonButton)ribbon.Tabs[0].Groups[0].Items[0]).PerformClick();
            Console.WriteLine("Ribbon click: pane " + (addIn.currentTaskPane == null ? "none" : addIn.currentTaskPane.Visible ? "shown" : "hidden"));

            addIn.OnShutdown();
            Console.WriteLine("Shutdown");
        }
    }
}
