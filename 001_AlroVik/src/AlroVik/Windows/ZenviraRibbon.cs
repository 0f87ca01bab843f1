/*
 * Handles the Office ribbon's events: loading does nothing, and each click on the button toggles
 * the add-in's current task pane.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools.Ribbon;

namespace AlroVik.Windows
{
    public partial class ZenviraRibbon : RibbonBase
    {
        private void ZenviraRibbon_Load(object sender, RibbonUIEventArgs e) { }

        private void taskPaneButton_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ToggleCurrentPaneVisibility(); 
        }
    }
}
