/*
 * Combo box item that marks mouse-enter as handled and clears its highlight, so hovering never
 * shows the usual highlight look.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace AlroVik
{
    public class GridComboBoxItem : ComboBoxItem
    {
        #region Protected Methods
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Call the base class mouse enter method
            base.OnMouseEnter(e);

            e.Handled = true;
            this.IsHighlighted = false;

        }
        #endregion
    }
}
