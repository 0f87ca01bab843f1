/*
 * Combo box item that reports hover changes to a single subscriber through its public delegate
 * field. Entering passes the item's Tag as the spot color and leaving passes null, so a subscriber
 * can preview a color while the pointer rests on an item.
 */
using PrivoTec;

namespace AlroVik
{
    public class ColorComboBoxItem : System.Windows.Controls.ComboBoxItem
    {
        #region Event Handlers
        public ColorComboItemSelectionHandler colorSelectionChanged;
        public delegate void ColorComboItemSelectionHandler(object sender, PrivoTecSpotColor color, bool isNoColor);
        #endregion

        #region Protected Methods
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Call the base class mouse enter method
            base.OnMouseEnter(e);


            if (colorSelectionChanged != null)
            {
                // The third argument is true only when Tag is null, which marks this item as the
                // no-color entry.
                colorSelectionChanged.Invoke(this, (PrivoTecSpotColor)this.Tag, (this.Tag == null));
            }
        }


        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            // Call the base class mouse leave method
            base.OnMouseLeave(e);

            IsHighlighted = false;
            if (colorSelectionChanged != null)
            {
                colorSelectionChanged.Invoke(this, null, false);
            }
        }
        #endregion
    }
}
