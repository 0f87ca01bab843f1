// Stand-in for the VSTO runtime's Office tools (Microsoft.Office.Tools, Microsoft.Office.Tools.Ribbon):
// custom task panes, the factory and the ribbon designer's objects, with what this project's
// add-ins and their ribbon designer use. The host side raises a ribbon's Load and a button's Click.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>The add-in's task panes.</summary>
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();
        public int Count { get { return panes.Count; } }
        public CustomTaskPane Add(UserControl control, string title) { return Add(control, title, null); }
        /// <summary>A hidden pane for the given document window (null: the active one).</summary>
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            CustomTaskPane p = new CustomTaskPane(control, title, window);
            panes.Add(p);
            return p;
        }
        public bool Remove(CustomTaskPane customTaskPane) { return panes.Remove(customTaskPane); }
        public IEnumerator<CustomTaskPane> GetEnumerator() { return panes.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return panes.GetEnumerator(); }
    }

    public class CustomTaskPane
    {
        internal CustomTaskPane(UserControl control, string title, object window) { Control = control; Title = title; Window = window; }
        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 600;
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public bool Visible { get; set; }
    }

    /// <summary>Makes the add-in's runtime objects; one ribbon factory for all its ribbons.</summary>
    public class Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();
        public RibbonFactory GetRibbonFactory() { return ribbonFactory; }
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection() { return new CustomTaskPaneCollection(); }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(RibbonBase ribbon) { Ribbon = ribbon; }
        public RibbonBase Ribbon { get; private set; }
    }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; private set; }
    }

    public enum RibbonControlIdType { Custom, Office }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    /// <summary>Makes the ribbon objects and knows the ribbons made over it.</summary>
    public class RibbonFactory
    {
        public readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
    }

    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public object Tag { get; set; }
        // The designer brackets its settings with these; there is no layout to defer here.
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public abstract class RibbonControl : RibbonComponent { }

    public class RibbonTab : RibbonComponent
    {
        internal RibbonTab() { }
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public string KeyTip { get; set; }
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        internal RibbonGroup() { }
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
        internal RibbonButton() { }
        public RibbonControlSize ControlSize { get; set; } = RibbonControlSize.RibbonControlSizeRegular;
        public string Description { get; set; }
        public System.Drawing.Image Image { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;
        /// <summary>The host's side: a click on the button.</summary>
        public void PerformClick() { if (Click != null) Click(this, new RibbonControlEventArgs(this)); }
    }

    /// <summary>A ribbon; it makes its controls through the factory it was made over.</summary>
    public abstract class RibbonBase : IDisposable
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }
        public RibbonFactory Factory { get; private set; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        /// <summary>The host's side: the ribbon is loaded.</summary>
        public void PerformLoad() { if (Load != null) Load(this, new RibbonUIEventArgs(this)); }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { if (disposing) Factory.Ribbons.Remove(this); }
    }

    /// <summary>The add-in's ribbons, as made over one factory.</summary>
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;
        protected RibbonCollectionBase(RibbonFactory factory) { this.factory = factory; }
        protected T GetRibbon<T>() where T : RibbonBase { return factory.Ribbons.OfType<T>().FirstOrDefault(); }
    }
}
