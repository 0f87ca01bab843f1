using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
#if POWERPOINT
using HostDocument = Microsoft.Office.Interop.PowerPoint.Presentation;
#else
using HostDocument = Microsoft.Office.Interop.Word.Document;
#endif

namespace AlroVik.Windows
{
    using PrivoTec;
    using System.Collections.Generic;
    using System.Windows.Data;

    public partial class BBColorDialog : Window
    {
        /// <summary>
        /// Fills the grid from the current palette. The last spot colour is the custom colour, and
        /// it is listed as a new copy built from its name, Lab and RGB values.
        /// </summary>
        public BBColorDialog(HostDocument pres)
        {
            InitializeComponent();
            _document = pres;

            this.colorGrid.SelectionChanged += new SelectionChangedEventHandler(colorGrid_SelectionChanged);
            this.colorGrid.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(colorGrid_MouseDoubleClick);

            this.colorGrid.ItemsSource = Palettes.SharedInstance(_document).CurrentSpotColorPalette;

            uint spotColorCount = Palettes.SharedInstance(_document).CurrentSpotColorPalette.NumberOfSpotColors;

            PrivoTecSpotColor color;
            List<PrivoTecSpotColor> colors = new List<PrivoTecSpotColor>();
            customColor = null;
            for (uint index = 0; index < spotColorCount; index ++)
            {
                color = Palettes.SharedInstance(_document).CurrentSpotColorPalette.GetSpotColorAtIndex(index);
                {
                    // With a count of zero the body never runs, so spotColorCount - 1 never wraps
                    // around.
                    if (index < spotColorCount - 1)
                    {
                        colors.Add(color);
                    }
                    else
                    {
                        //this is the last color and therefore the custom color
                        customColor = Palettes.SharedInstance(_document).CurrentSpotColorPalette.GetSpotColorAtIndex(index);

                        var customLabColor = customColor.LabColor;
                        var customRGBColor = customColor.DeviceRGBColor;
                        PrivoTecSpotColor customColorCopy = new PrivoTecSpotColor(customColor.Name, customLabColor, customRGBColor);

                        colors.Add(customColorCopy);
                    }
                }
            }
            // Replaces the palette set as the source earlier, so the grid shows the list built
            // here.
            this.colorGrid.ItemsSource = colors;
        }

        public bool isFill { get; set; }

        /// <summary>
        /// When the selection matches the custom colour by name, the stored palette object is
        /// returned instead of the grid copy. Both colours must be non-null.
        /// </summary>
        public PrivoTecSpotColor GetCurrentColor()
        {
            if (_currentColor.FullName != customColor.Name)
            {
                return _currentColor;

            }
            return customColor;
        }

        public void SetCurrentColor(PrivoTecSpotColor newColor)
        {
            _currentColor = newColor;
            // A null selection clears the swatch.
            this.currentColorBox.Fill = _currentColor?.MediaBrush;
            this.colorGrid.SelectedItem = _currentColor;
            if (_currentColor != null)
            {
                this.colorGrid.ScrollIntoView(_currentColor);
            }
        }

        private void colorGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sendNewColorSelection();
            Close();
        }

        private void colorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.applyButton.IsEnabled = (this.colorGrid.SelectedItem != null);
            PrivoTecSpotColor color = (PrivoTecSpotColor)this.colorGrid.SelectedItem;
            this.SetCurrentColor(color);
        }

        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
            sendNewColorSelection();
            // Clearing the text fires TextChanged, which reinstalls the filter. Nulling it
            // afterwards leaves the view unfiltered.
            this.filterField.Text = "";
            ICollectionView view = CollectionViewSource.GetDefaultView(this.colorGrid.ItemsSource);
            view.Filter = null;
            Close();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.filterField.Text = "";
            ICollectionView view = CollectionViewSource.GetDefaultView(this.colorGrid.ItemsSource);
            view.Filter = null;
            Close();
        }
        private void sendNewColorSelection()
        {
            if (this.selectionChanged != null && this.colorGrid.SelectedItem != null)
            {
                var color = (PrivoTecSpotColor)this.colorGrid.SelectedItem;
                
                // The grid holds a copy of the custom colour, so a name match sends the stored
                // original.
                if (color.FullName != customColor.Name)
                {
                    this.selectionChanged(this, color, this.isFill);
                }
                else
                {
                    this.selectionChanged(this, customColor, this.isFill);
                }
            }
        }

        private bool FilterZenviraColor(object obj)
        {
            var color = obj as PrivoTecSpotColor;
            if (color == null)
            {
                return false;
            }

            string text = filterField.Text;

            // Blank or whitespace-only text shows every colour. Otherwise the match is a
            // case-insensitive substring test on FullName.
            if (text.Trim().Length == 0)
            {
                return true;
            }

            string lowerText = text.ToLower();

            return color.FullName.ToLower().Contains(lowerText);

        }


        public delegate void ColorDialogSelectionHandler(object sender, PrivoTecSpotColor color, bool isFill);

        public ColorDialogSelectionHandler selectionChanged;


        private PrivoTecSpotColor _currentColor;

        private HostDocument _document;

        /// <summary>
        /// Static, so it is shared by all dialogs and overwritten by each constructor.
        /// </summary>
        private static PrivoTecSpotColor customColor;

        private void textBox1_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.colorGrid.ItemsSource);
            // Clearing and then reassigning the filter makes the view run it again against the new
            // text.
            view.Filter = null;
            view.Filter = FilterZenviraColor;
        }
    }
}
