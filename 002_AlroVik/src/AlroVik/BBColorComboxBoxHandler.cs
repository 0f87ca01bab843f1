/*
 * Turns a WPF ComboBox into a spot-color picker for a Word document. While closed, the box shows
 * one item for the chosen color. Opening the drop-down rebuilds it as a color grid, the palette's
 * last color, recent colors, an optional no-color entry and a final more-colors entry that opens a
 * dialog. Hovering an entry previews it through colorHoverChanged, leaving it reverts to the color
 * in effect when the drop-down opened, and clicking keeps it. Closing the drop-down shows the kept
 * color, raises colorSelectionChanged and records it as a recent color in the shared palettes.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
namespace AlroVik
{
    /// <summary>
    /// Keeps two colors: _originalColor, the fallback a hover preview returns to, and
    /// _currentColor, the color previewed or chosen so far.
    /// </summary>
    class BBColorComboxBoxHandler
    {
        public delegate void ColorSelectionHandler(object sender, ComboBox comboxBox, PrivoTec.PrivoTecSpotColor color );
        /// <summary>
        /// Raised by SetSelectedColor with _currentColor whenever the box shows a new selected
        /// item; the call made from the constructor happens before any subscriber can be attached.
        /// </summary>
        public ColorSelectionHandler colorSelectionChanged;
        public delegate void ColorHoverHandler(object sender, ComboBox comboxBox, PrivoTec.PrivoTecSpotColor color);
        /// <summary>
        /// Raised by UserChoseColor on every hover, mouse leave, click or dialog choice, carrying
        /// the color to preview, which is null for no color.
        /// </summary>
        public  ColorHoverHandler colorHoverChanged;
        private ComboBox _comboxBox;
        private PrivoTec.PrivoTecSpotColor _originalColor;
        private PrivoTec.PrivoTecSpotColor _currentColor;
        public PrivoTec.PrivoTecSpotColor OriginalColor { 
            get {
                return _originalColor;
            }
            // Setting replaces both colors and adds and selects an item for the new color, which
            // also raises colorSelectionChanged.
            set {
                this._originalColor = value;
                this._currentColor = _originalColor;
                this.SetSelectedColor(_currentColor);
            }
        
        }
        /// <summary>
        /// When false, the drop-down omits the no-color entry; it is read each time the drop-down
        /// opens.
        /// </summary>
        public Boolean canChooseNoColor = true;
        private Microsoft.Office.Interop.Word.Document _document;
        public BBColorComboxBoxHandler( ComboBox box, PrivoTec.PrivoTecSpotColor color, Microsoft.Office.Interop.Word.Document pres)
        {
            _document = pres;
            _comboxBox = box;
            _originalColor = color;
            _currentColor = color;

            // The drop-down content is built when it opens and the result is committed when it
            // closes, so both handlers are needed.
            _comboxBox.DropDownOpened += new EventHandler(comboBox_DropDownOpened);
            _comboxBox.DropDownClosed += new EventHandler(comboBox_DropDownClosed);
  
            // Adds the single item that shows the starting color while the box is closed.
            this.SetSelectedColor(_currentColor);
        }

        /// <summary>
        /// Decides the current color: a null color falls back to _originalColor, a non-null color
        /// is taken as is, and isNoColor overrides both with null. For example, (null, false) from
        /// a mouse leave restores the original, while (null, true) from the no-color entry gives
        /// null.
        /// </summary>
        public void UserChoseColor(PrivoTec.PrivoTecSpotColor color, Boolean isNoColor = false)
        {
            if (color == null)
            { 
                _currentColor = _originalColor;
            }
            else
            {
                _currentColor = color;
             }

            if (isNoColor)
            {
                _currentColor = null;
            }

            if (colorHoverChanged != null) 
            {
                this.colorHoverChanged(this, _comboxBox, _currentColor);
            }
        }

        /// <summary>
        /// Receives hover reports from ColorComboBoxItem entries.
        /// </summary>
        public void ColorItem_ColorSelectionHandler(object sender, PrivoTec.PrivoTecSpotColor color, Boolean isNoColor)
        {
            UserChoseColor(color, isNoColor);
        }

        /// <summary>
        /// A null color from the dialog is treated as no color, and the choice is shown and added
        /// to the recent colors right away; isFill is not read.
        /// </summary>
        public void ColorChooserDialog_SelectionHandler(object sender, PrivoTec.PrivoTecSpotColor color, Boolean isFill)
        {
            UserChoseColor(color, color == null);
            SetSelectedColor(color);
            Palettes.SharedInstance(_document).AddRecentSpotColor(color);
        }

        private void bt_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Remove handler to avoid leaks
            if (sender is ColorComboBoxItem)
            {
                ColorComboBoxItem colorItem = (ColorComboBoxItem)sender;
                // Once detached, a mouse leave on the clicked entry no longer resets _currentColor
                // to _originalColor, so the clicked color survives until the drop-down closes.
                colorItem.colorSelectionChanged -= new ColorComboBoxItem.ColorComboItemSelectionHandler(ColorItem_ColorSelectionHandler);
            }

           // If this is the last item then show the dialog
            int selIndex = _comboxBox.Items.IndexOf(sender);
            // The more-colors entry is always added last in comboBox_DropDownOpened, so the last
            // index identifies it.
            if (selIndex == (_comboxBox.Items.Count - 1))
            { 
                    AlroVik.Windows.BBColorDialog dialog = new AlroVik.Windows.BBColorDialog(_document);
                    dialog.isFill = true;
                    // The dialog starts from the previewed or chosen color, and its choices arrive
                    // through ColorChooserDialog_SelectionHandler.
                    dialog.SetCurrentColor(this._currentColor);
                    dialog.selectionChanged += new AlroVik.Windows.BBColorDialog.ColorDialogSelectionHandler(ColorChooserDialog_SelectionHandler);
                    dialog.ShowDialog();
            } 
            else
            {
                // Entries without a Tag, such as the no-color entry, give a null color with
                // isNoColor true, which clears the current color.
                UserChoseColor(((PrivoTec.PrivoTecSpotColor) ((ComboBoxItem)sender).Tag), ((ComboBoxItem)sender).Tag == null);
            }
        }

        /// <summary>
        /// Builds a 14 by 14 swatch plus a label in a horizontal panel; a null color leaves the
        /// swatch unfilled, and isCurrent appends the localized current marker. The item is always
        /// a ColorComboBoxItem, which the casts in comboBox_DropDownOpened rely on, and every item
        /// routes mouse-up to bt_PreviewMouseUp.
        /// </summary>
        private ComboBoxItem GetComboxBoxItem( PrivoTec.PrivoTecSpotColor color, String text, bool isOutline, Boolean isCurrent = false)
        {
            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            System.Windows.Shapes.Rectangle rec = new System.Windows.Shapes.Rectangle();
            rec.Height = 14;
            rec.Width = 14;
            rec.Margin = new System.Windows.Thickness(2, 2, 2, 2);

            if (color != null)
            {
                rec.Fill = color.MediaBrush;
            }

            panel.Children.Add(rec);

            System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock();
            label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            if (isCurrent)
            {
                label.Text = text + GalsaLio.Properties.Resources.Current;
            }
            else
            {
                label.Text = text;
            }
            label.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            panel.Children.Add(label);

            ComboBoxItem item = new ColorComboBoxItem();
            item.Content = panel;
            item.PreviewMouseUp += new MouseButtonEventHandler(bt_PreviewMouseUp);
            return item;
        }

       /// <summary>
       /// Appends, without clearing, an item for color, labelled with its Name or "--" for null,
       /// and selects it. The event passes _currentColor rather than the argument; every caller
       /// sets the two to the same color first.
       /// </summary>
       public void SetSelectedColor(PrivoTec.PrivoTecSpotColor color)
        {
            System.Windows.Controls.ComboBoxItem item = null;

            if (color != null)
            {
                item = this.GetComboxBoxItem(color, color.Name, false);
            }
            else
            {
                item = this.GetComboxBoxItem(null, "--", false);
            }

            this._comboxBox.Items.Add(item);
            this._comboxBox.SelectedItem = item;

            if (this.colorSelectionChanged != null)
            {
                this.colorSelectionChanged(this, _comboxBox, _currentColor);
            }
        }

        /// <summary>
        /// Grid choices are never treated as no color.
        /// </summary>
        public void ColorGrid_ColorSelectionHandler(object sender, PrivoTec.PrivoTecSpotColor color)
        {
            UserChoseColor(color, false);
         }

        /// <summary>
        /// Commits _currentColor, the last hovered, clicked or restored color, and records it as
        /// recent.
        /// </summary>
        void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            SetSelectedColor(_currentColor);
            Palettes.SharedInstance(_document).AddRecentSpotColor(_currentColor);
          }
        void comboBox_DropDownOpened(object sender, EventArgs e)
        {
   
            // Making the current color the new original means a mouse leave during this drop-down
            // reverts to the color shown when it opened.
            _originalColor = _currentColor;
            // Clearing drops the selected-color items that SetSelectedColor appended.
            _comboxBox.Items.Clear();
        
            System.Windows.Controls.ComboBoxItem item = null;

            AlroVik.Windows.BBColorGrid grid = new AlroVik.Windows.BBColorGrid(_document);
            grid.colorSelectionChanged += new AlroVik.Windows.BBColorGrid.ColorSelectionHandler(ColorGrid_ColorSelectionHandler);
        
            // GridComboBoxItem suppresses hover highlighting, so the grid reports picks only
            // through ColorGrid_ColorSelectionHandler.
            item = new GridComboBoxItem();
            item.Content = grid;

            this._comboxBox.Items.Add(item);
            this._comboxBox.Items.Add(new Separator());

            item = new ComboBoxItem();
            // Headers are not hit-testable, so they cannot be hovered or clicked.
            item.IsHitTestVisible = false;
            item.Background = System.Windows.Media.Brushes.WhiteSmoke;

            System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock();
            text.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            text.Text = GalsaLio.Properties.Resources.Custom_Color;
            text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 90, 90));
            text.FontWeight = System.Windows.FontWeights.Bold;
            text.Margin = new System.Windows.Thickness(6, 4, 6, 4);
            item.Content = text;

            this._comboxBox.Items.Add(item);

            UInt32 colorsInPalette = Palettes.SharedInstance(_document).CurrentSpotColorPalette.NumberOfSpotColors;
            // The custom color is the palette's last spot color; with 12 colors this is index 11.
            PrivoTec.PrivoTecSpotColor customColor = Palettes.SharedInstance(_document).CurrentSpotColorPalette.GetSpotColorAtIndex(colorsInPalette - 1);

            ColorComboBoxItem customItem = (ColorComboBoxItem)GetComboxBoxItem(customColor, customColor.Name, false);
            // Tag carries the color that the hover and click handlers read back.
            customItem.Tag = customColor;
            customItem.colorSelectionChanged += new ColorComboBoxItem.ColorComboItemSelectionHandler(ColorItem_ColorSelectionHandler);

            this._comboxBox.Items.Add(customItem);
           
            // Recently used colors
            if (Palettes.SharedInstance(_document).RecentSpotColors.Count > 0)
            {
                this._comboxBox.Items.Add(new Separator());

                item = new ComboBoxItem();
                item.IsHitTestVisible = false;
                item.Background = System.Windows.Media.Brushes.WhiteSmoke;

                System.Windows.Controls.TextBlock recentText = new System.Windows.Controls.TextBlock();
                recentText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                recentText.Text = GalsaLio.Properties.Resources.Recent_Colors;
                recentText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 90, 90));
                recentText.FontWeight = System.Windows.FontWeights.Bold;
                recentText.Margin = new System.Windows.Thickness(6, 4, 6, 4);
                item.Content = recentText;

                this._comboxBox.Items.Add(item);

                foreach (PrivoTec.PrivoTecSpotColor recentColor in Palettes.SharedInstance(_document).RecentSpotColors)
                {
                    // The entry equal to _currentColor by == gets the current marker.
                    ColorComboBoxItem recentItem = (ColorComboBoxItem)GetComboxBoxItem(recentColor, recentColor.Name, false, (recentColor == _currentColor));
                    recentItem.Tag = recentColor;
                    recentItem.colorSelectionChanged += new ColorComboBoxItem.ColorComboItemSelectionHandler(ColorItem_ColorSelectionHandler);
                    this._comboxBox.Items.Add(recentItem);
                }

            }

            if (canChooseNoColor)
            {
                this._comboxBox.Items.Add(new Separator());
                // No Tag is set, so both hover and click report this entry as no color.
                ColorComboBoxItem noItem = (ColorComboBoxItem)GetComboxBoxItem(null, GalsaLio.Properties.Resources.No_Color, false);
                noItem.colorSelectionChanged += new ColorComboBoxItem.ColorComboItemSelectionHandler(ColorItem_ColorSelectionHandler);
                this._comboxBox.Items.Add(noItem);
            }
            this._comboxBox.Items.Add(new Separator());
            // Must stay the last item, since bt_PreviewMouseUp opens the dialog for the last
            // index; it has no Tag and no hover handler.
            this._comboxBox.Items.Add(GetComboxBoxItem(null, GalsaLio.Properties.Resources.More_Colors  , false));
        }
    }
}
