namespace AlroVik.Windows
{
    partial class ZenviraRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ZenviraRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.zenviraTab = this.Factory.CreateRibbonTab();
            this.GroupDrawing = this.Factory.CreateRibbonGroup();
            this.taskPaneButton = this.Factory.CreateRibbonButton();
            this.zenviraTab.SuspendLayout();
            this.GroupDrawing.SuspendLayout();
            //
            // zenviraTab
            //
            this.zenviraTab.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.zenviraTab.ControlId.OfficeId = "TabHome";
            this.zenviraTab.Groups.Add(this.GroupDrawing);
            this.zenviraTab.KeyTip = "PNT";
            this.zenviraTab.Label = "TabHome";
            this.zenviraTab.Name = "zenviraTab";
            this.zenviraTab.Tag = "PNT";
            //
            // GroupDrawing
            //
            this.GroupDrawing.Items.Add(this.taskPaneButton);
            this.GroupDrawing.Label = "ZENVIRA® Office";
            this.GroupDrawing.Label = "";
            this.GroupDrawing.Name = "GroupDrawing";
            //
            // taskPaneButton
            //
            this.taskPaneButton.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.taskPaneButton.Description = "Show/Hide Colors Pane";
            this.taskPaneButton.Image = null;
            this.taskPaneButton.Label = "ZENVIRA® Office";
            this.taskPaneButton.Name = "taskPaneButton";
            this.taskPaneButton.ShowImage = true;
            this.taskPaneButton.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.taskPaneButton_Click);
            //
            // ZenviraRibbon
            //
            this.Name = "ZenviraRibbon";
#if WORD
            this.RibbonType = "Microsoft.Word.Document";
#else
            this.RibbonType = "Microsoft.PowerPoint.Presentation";
#endif
            this.Tabs.Add(this.zenviraTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.ZenviraRibbon_Load);
            this.zenviraTab.ResumeLayout(false);
            this.zenviraTab.PerformLayout();
            this.GroupDrawing.ResumeLayout(false);
            this.GroupDrawing.PerformLayout();
        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab zenviraTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup GroupDrawing;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton taskPaneButton;
    }

#if !WORD
    partial class ThisRibbonCollection
    {
        internal ZenviraRibbon ZenviraRibbon
        {
            get { return this.GetRibbon<ZenviraRibbon>(); }
        }
    }
#endif
}
