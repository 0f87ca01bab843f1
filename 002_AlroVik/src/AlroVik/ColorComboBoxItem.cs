/*
 * Combo box items that change how hovering works: ColorComboBoxItem reports entering and leaving
 * so its owner can preview a color, and GridComboBoxItem swallows hovering so a hosted grid is not
 * highlighted.
 */
using System;
using System.Windows.Input;
namespace AlroVik
{
    // Custom combo box item that tracks its mouse movements reporting them to the handler
    public class ColorComboBoxItem : System.Windows.Controls.ComboBoxItem
    {
        public delegate void ColorComboItemSelectionHandler(object sender, PrivoTec.PrivoTecSpotColor color, Boolean isNoColor);
        public ColorComboItemSelectionHandler colorSelectionChanged;

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (this.colorSelectionChanged != null)
            {
                // Tag holds the entry's color; a missing Tag is reported as no color.
                this.colorSelectionChanged(this, ((PrivoTec.PrivoTecSpotColor)this.Tag), this.Tag == null);
            }
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsHighlighted = false;

            if (this.colorSelectionChanged != null)
            {
                // A null color with isNoColor false asks the listener to restore its original
                // color rather than clear it.
                this.colorSelectionChanged(this, null, false);
            }
        }
    }

    public class GridComboBoxItem : System.Windows.Controls.ComboBoxItem
    {
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Handling the event and clearing IsHighlighted keeps the item from showing as
            // hovered.
            e.Handled = true;
            IsHighlighted = false;
        }
    }
}
