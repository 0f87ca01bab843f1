#if WORD
using HostApplication = Microsoft.Office.Interop.Word.Application;
#else
using HostApplication = Microsoft.Office.Interop.PowerPoint.Application;
#endif

namespace AlroVik
{
    /// <summary>
    /// The half of ThisAddIn that the VSTO runtime drives: the host hands in the factory and its
    /// application, then raises Startup and Shutdown.
    /// </summary>
    public sealed partial class ThisAddIn
    {
        internal HostApplication Application;
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        public event System.EventHandler Startup;
        public event System.EventHandler Shutdown;

        public ThisAddIn(Microsoft.Office.Tools.Factory factory, HostApplication application)
        {
            Globals.Factory = factory;
            Globals.ThisAddIn = this;
            this.Application = application;
            this.CustomTaskPanes = factory.CreateCustomTaskPaneCollection();
            new AlroVik.Windows.ZenviraRibbon();
            this.InternalStartup();
        }

        public void OnStartup()
        {
            if (this.Startup != null) this.Startup(this, System.EventArgs.Empty);
        }

        public void OnShutdown()
        {
            if (this.Shutdown != null) this.Shutdown(this, System.EventArgs.Empty);
        }
    }

    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;
        private static Microsoft.Office.Tools.Factory _factory;
        private static AlroVik.Windows.ThisRibbonCollection _ThisRibbonCollection;
    }
}

namespace AlroVik.Windows
{
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) : base(factory)
        {
        }
    }
}
