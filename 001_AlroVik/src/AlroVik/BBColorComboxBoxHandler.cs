/*
 * Drives a WPF ComboBox that shows one spot colour. When dropped down, it offers a colour grid,
 * the palette's custom colour, recent colours, an optional no-colour entry and a More Colours
 * entry that opens a colour dialog. While the list is open, clicks and grid picks only change the
 * current colour and raise colorHoverChanged, so a caller can preview. Closing the list commits
 * the colour: it is shown as the selected item, colorSelectionChanged is raised and the colour is
 * added to the recent colours. Opening the list saves the current colour as the original, which a
 * null pick falls back to, while a dialog pick commits straight away.
 */
using System.Windows;
using System.Windows.Controls;
using PrivoTec;
using AlroVik.Windows;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Media;
using System.Windows.Shapes;
using GalsaLio.Properties;
using System.Windows.Input;
namespace AlroVik
{
    /// <summary>
    /// Holds the combo box, the presentation whose palettes feed the list, and the original and
    /// current colours; a null current colour means no colour and is shown as "--".
    /// </summary>
    class BBColorComboxBoxHandler
    {
        public delegate void ColorSelectionHandler(object sender, ComboBox comboxBox, PrivoTecSpotColor color);
 
        public delegate void ColorHoverHandler(object sender, ComboBox comboxBox, PrivoTecSpotColor color);
        
        /// <summary>
        /// Raised by SetSelectedColor with the current colour each time it runs after a handler has
        /// been attached.
        /// </summary>
        public BBColorComboxBoxHandler.ColorSelectionHandler colorSelectionChanged;
        /// <summary>
        /// Raised by UserChoseColor for every pick made while the list is open, before anything is
        /// committed.
        /// </summary>
        public BBColorComboxBoxHandler.ColorHoverHandler colorHoverChanged;

        private ComboBox _comboxBox;
        private PrivoTecSpotColor _originalColor;
        private PrivoTecSpotColor _currentColor;
        private PrivoTecSpotColor _customColor;
        private Presentation _pptPresentation;

        public PrivoTecSpotColor CustomColor
        {
            get { return _customColor; }
            set
            {
                _customColor = value;
            }
        }
        public PrivoTecSpotColor OriginalColor
        {
            get { return _originalColor; }
            set
            {
                // Setting the original also resets the current colour and shows it at once, which
                // raises colorSelectionChanged.
                _originalColor = value;
                _currentColor = _originalColor;
                SetSelectedColor(_currentColor);
            }
        }

        /// <summary>
        /// Read at every drop-down opening, so a change takes effect from the next opening.
        /// </summary>
        public bool canChooseNoColor = true;

        public BBColorComboxBoxHandler(ComboBox box, PrivoTecSpotColor color, Presentation pres)
        {
            _pptPresentation = pres;
            _comboxBox = box;
            _originalColor = color;
         _currentColor = color;
            
           // The default custom colour is built from fixed Lab and RGB components; the drop-down
           // list takes its custom entry from the palette instead of this field.
           PrivoTecColor labColor = new PrivoTecColor(new double[] { 0.49330000000000002, 0.77659999999999996, 
                            0.28300000000000003 }, PrivoTecColorSpace.DeviceLAB());
           PrivoTecColor rgbColor = new PrivoTecColor(0.8784313725490196, 0, 0.30196078431372547);
           _customColor = new PrivoTecSpotColor("Jalrovik 9999 C", labColor, rgbColor);

            _comboxBox.DropDownOpened+=comboBox_DropDownOpened;
            _comboxBox.DropDownClosed += comboBox_DropDownClosed;
            
            
            // No handler can be attached yet, so showing the initial colour here raises no event.
            SetSelectedColor(_currentColor);
        }
        /// <summary>
        /// Null falls back to the original colour, and isNoColor overrides any colour with null;
        /// for example (red, true) gives null and (null, false) gives the colour saved at opening.
        /// </summary>
        public void UserChoseColor(PrivoTecSpotColor color, bool isNoColor = false)
        {
            if (color == null)
            {
               _currentColor = _originalColor; 
            }
            else
            {
                _currentColor = color; 
            }
            if (isNoColor == true)
            {
               _currentColor = null;
            }
            if (colorHoverChanged != null)
            {
               colorHoverChanged(this, _comboxBox, _currentColor);
            }
            
        }
        public void ColorItem_ColorSelectionHandler(object sender, PrivoTecSpotColor color, bool isNoColor)
        {
            this.UserChoseColor(color, isNoColor);
        }

        public void ColorChooserDialog_SelectionHandler(object sender, PrivoTecSpotColor color, bool isFill)
        {
            // A null colour from the dialog is treated as no colour, and the pick is committed and
            // recorded as recent without waiting for the list to close.
            this.UserChoseColor(color, color == null ? true : false); 
            this.SetSelectedColor(color);
            Palettes.SharedInstance(_pptPresentation).AddRecentSpotColor(color); 
        }
        void bt_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
              if (sender is ColorComboBoxItem)
                {
                    ColorComboBoxItem item = (ColorComboBoxItem)sender;
                    // Detaching here keeps the item's own selection event from reaching
                    // ColorItem_ColorSelectionHandler, so the click is handled only by the code
                    // below.
                    item.colorSelectionChanged -= ColorItem_ColorSelectionHandler;
                }
                int index = _comboxBox.Items.IndexOf(sender);
                // DropDownOpened appends the More Colours entry last, and this test relies on it
                // staying last.
                if (index == (_comboxBox.Items.Count - 1))
                {
                   Windows.BBColorDialog picker = new BBColorDialog(_pptPresentation);
                    picker.isFill = true;
                    picker.SetCurrentColor(_currentColor); 
                    picker.selectionChanged+=ColorChooserDialog_SelectionHandler;
                    picker.ShowDialog();
                }
                else
                {
                    // Apart from the last entry, the no-colour entry is the only clickable item
                    // without a Tag, so a null Tag means no colour.
                    if (((ComboBoxItem)sender).Tag == null)
                    {
                       UserChoseColor((PrivoTecSpotColor)((ComboBoxItem)sender).Tag, true); 
                    }
                   
                   else
                    {
                        UserChoseColor((PrivoTecSpotColor)((ComboBoxItem)sender).Tag); 
                    }
                }
        }
        /// <summary>
        /// Every item is built as a ColorComboBoxItem, which is why callers can cast the result,
        /// and each one routes its mouse-up to bt_PreviewMouseUp; isCurrent appends the Current
        /// resource text to the label.
        /// </summary>
        private ComboBoxItem GetComboxBoxItem(PrivoTecSpotColor color,string text, bool isOutline, bool isCurrent =false)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            Rectangle rectangle = new Rectangle();
            rectangle.Height = 14;
            rectangle.Width = 14;
            rectangle.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            
            
           // A null colour leaves the swatch unfilled, as for the no-colour and More Colours
           // entries.
           if (color != null)
            {
             rectangle.Fill = color.MediaBrush;
            }
           panel.Children.Add(rectangle);
            
           TextBlock block = new TextBlock();
           
            block.VerticalAlignment = VerticalAlignment.Center;
           if (isCurrent)
           {
               block.Text = text + Resources.Current;
           }
           else
           {
               block.Text = text;
           }
            block.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            panel.Children.Add(block);

            ComboBoxItem item = new ColorComboBoxItem();
            item.Content = panel;
            item.PreviewMouseUp+=bt_PreviewMouseUp;

            return item;
        }
        /// <summary>
        /// Items are not cleared here, only appended and selected; the event carries the current
        /// colour rather than the argument, so callers set the current colour first.
        /// </summary>
        public void SetSelectedColor(PrivoTecSpotColor color)
        {
            ComboBoxItem item = null;

            if (color == null)
            {
               item= GetComboxBoxItem(null, "--", false,false);
               
            }
            else
            {
                item = GetComboxBoxItem(color, color.Name, false,false);
            }
            
            _comboxBox.Items.Add(item);
            _comboxBox.SelectedItem = item;
                if (colorSelectionChanged != null)
            {
               colorSelectionChanged(this, _comboxBox , _currentColor);
            }
            
        }
        public void ColorGrid_ColorSelectionHandler(object sender, PrivoTecSpotColor color) // From the grid of colors
        {
            this.UserChoseColor(color);
        }

        private void comboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            SetSelectedColor(_currentColor);
            // Closing commits even when nothing was picked, so the colour from the opening is
            // shown again and recorded as recent.
            Palettes.SharedInstance(_pptPresentation).AddRecentSpotColor(_currentColor); 
        }

        private void comboBox_DropDownOpened(object sender, System.EventArgs e)
        {
           // Snapshot taken at opening; a pick passing a null colour while the list is open falls
           // back to it.
           _originalColor = _currentColor; 
            // The list is rebuilt on every opening, so palette and recent-colour changes show up
            // the next time.
            _comboxBox.Items.Clear();

            ComboBoxItem baseItem = null;

            Windows.BBColorGrid colorGrid = new Windows.BBColorGrid(_pptPresentation);
            colorGrid.colorSelectionChanged += ColorGrid_ColorSelectionHandler;
            baseItem = new GridComboBoxItem();
            baseItem.Content = colorGrid;
            _comboxBox.Items.Add(baseItem);
           _comboxBox.Items.Add(new Separator());
          
            baseItem = new ComboBoxItem();
            
            // Header rows are not hit-testable and have no mouse-up handler, so they can't be
            // picked.
            baseItem.IsHitTestVisible = false;
            baseItem.Background = Brushes.WhiteSmoke;
            
            
            TextBlock _textblock = new TextBlock();
            _textblock.VerticalAlignment = VerticalAlignment.Center;
            _textblock.Text = Resources.Custom_Color;
            _textblock.Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            _textblock.FontWeight = FontWeights.Bold;
           
            
            _textblock.Margin = new System.Windows.Thickness(6, 4, 6, 4);
            baseItem.Content = _textblock;
            _comboxBox.Items.Add(baseItem);

            // The custom colour is read as the last entry of the current palette.
            uint count = Palettes.SharedInstance(_pptPresentation).CurrentSpotColorPalette.NumberOfSpotColors;
            PrivoTecSpotColor customColor = Palettes.SharedInstance(_pptPresentation).CurrentSpotColorPalette.GetSpotColorAtIndex(count - 1);
            
            ColorComboBoxItem item =(ColorComboBoxItem) GetComboxBoxItem(customColor, customColor.Name, false, false);

            item.Tag = customColor;
            item.colorSelectionChanged += new ColorComboBoxItem.ColorComboItemSelectionHandler(this.ColorItem_ColorSelectionHandler);
            _comboxBox.Items.Add(item);
            
            if (Palettes.SharedInstance(_pptPresentation).RecentSpotColors.Count > 0)
            {
              _comboxBox.Items.Add(new Separator());
                baseItem = new ComboBoxItem();
                baseItem.IsHitTestVisible = false;
                baseItem.Background = Brushes.WhiteSmoke;

                _textblock = new TextBlock();
                _textblock.VerticalAlignment = VerticalAlignment.Center;
                _textblock.Text = Resources.Recent_Colors;
                _textblock.Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 90));
                _textblock.FontWeight = FontWeights.Bold;

                _textblock.Margin = new System.Windows.Thickness(6, 4, 6, 4);
                baseItem.Content = _textblock;
                _comboxBox.Items.Add(baseItem);

                foreach (PrivoTecSpotColor recentColor in Palettes.SharedInstance(_pptPresentation).RecentSpotColors)
                {
                   // The recent entry equal to the current colour gets the Current suffix.
                   item =(ColorComboBoxItem) GetComboxBoxItem(recentColor, recentColor.Name, false,recentColor==_currentColor);
                    item.Tag = recentColor;
                    item.colorSelectionChanged += ColorItem_ColorSelectionHandler;
                    _comboxBox.Items.Add(item);
                }
            }

             if (canChooseNoColor)
            {
                _comboxBox.Items.Add(new Separator());
            item = (ColorComboBoxItem)GetComboxBoxItem(null, Resources.No_Color, false, false);
            item.colorSelectionChanged += ColorItem_ColorSelectionHandler;
            _comboxBox.Items.Add(item);
            }
            _comboxBox.Items.Add(new Separator());
            // Must stay the final item, because bt_PreviewMouseUp opens the colour dialog for the
            // last index.
            _comboxBox.Items.Add(GetComboxBoxItem(null, Resources.More_Colors, false, false));
        }
        
        
    }
}
