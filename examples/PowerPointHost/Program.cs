// PowerPoint's part, and no more: what PowerPoint and its VSTO runtime do for the add-in, over the
// Office stand-in. It opens a presentation in a window, creates ThisAddIn as the runtime would and
// raises Startup, then selects a shape, clicks the ribbon button and raises Shutdown.
// Under Mono it stops where WPF is first needed (the licence dialog on first run, or the task pane).
using System;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace PowerPointHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application app = new Application();
            Presentation pres = app.Presentations.Add();
            Console.WriteLine("PowerPoint: " + pres.Name + " open in " + app.Windows.Count + " window");

            Factory factory = new Factory();
            AlroVik.ThisAddIn addIn = new AlroVik.ThisAddIn(factory, app);
            RibbonBase ribbon = factory.GetRibbonFactory().Ribbons[0];
            ribbon.PerformLoad();
            addIn.OnStartup();
            Console.WriteLine("Startup: add-in " + (addIn.PrivoTecPrintingEnabled ? "enabled" : "disabled") + ", " + factory.GetRibbonFactory().Ribbons.Count + " ribbon");

            Shape shape = pres.Slides[1].Shapes.AddShape(100, 100, 200, 100);
            app.ActiveWindow.Selection.Select(shape);
            Console.WriteLine("Selection change: " + app.ActiveWindow.Selection.ShapeRange.Count + " shape selected");

            ((RibbonButton)ribbon.Tabs[0].Groups[0].Items[0]).PerformClick();
            Console.WriteLine("Ribbon click: pane " + (addIn.currentTaskPane == null ? "none" : addIn.currentTaskPane.Visible ? "shown" : "hidden"));

            addIn.OnShutdown();
            Console.WriteLine("Shutdown");
        }
    }
}
