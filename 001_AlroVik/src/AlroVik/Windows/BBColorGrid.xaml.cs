/*
 * Builds a grid of clickable color swatches from the shared spot color palette of a PowerPoint
 * presentation, one rectangle per XAML grid cell. Each swatch carries its palette entry in Tag.
 * Hovering outlines a swatch and reports its color through colorSelectionChanged, and leaving
 * reports null. A click pins the swatch as the selection by removing its hover handlers, and
 * returns the previously pinned swatch to normal hover behavior.
 */
using System.Windows.Controls;
using System.Windows.Shapes;
using PrivoTec;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Input;
using System.Windows.Media;

namespace AlroVik.Windows
{
    /// <summary>
    /// Interaction logic for BBColorGrid.xaml
    /// </summary>
    public partial class BBColorGrid : UserControl
    {
        #region Event Handlers
        /// <summary>
        /// Single subscriber field that receives the hovered or clicked color, or null when the
        /// pointer leaves a swatch that is not pinned.
        /// </summary>
        public ColorSelectionHandler colorSelectionChanged;
        public delegate void ColorSelectionHandler(object sender, PrivoTecSpotColor color);
        #endregion

        #region Ivars
        private Presentation pptPresentation;
        /// <summary>
        /// The swatch last clicked; it keeps its outline because its hover handlers are detached.
        /// </summary>
        private Rectangle selectedView;
        #endregion

        #region Constructors and Finalizers
        /// <summary>
        /// The grid's rows and columns come from the XAML.
        /// </summary>
        public BBColorGrid(Presentation pres)
        {
            InitializeComponent();

            pptPresentation = pres;

            int numberOfRows = grid.RowDefinitions.Count;
            int numberOfColumns = grid.ColumnDefinitions.Count;
            // Palette position of the current cell; it advances by one per column and then jumps
            // ahead at the end of each row.
            int index = 0;
            int numberOfTotalTints = 20;
            int columns = 7;
            for (int row = 0; row < numberOfRows; row++)
            {
                for (int column = 0; column < numberOfColumns; column++)
                {
                    // Create a swatch rectangle for this cell
                    Rectangle view = new Rectangle();
                    // Swatch size is taken from the numeric value of the matching column and row
                    // definitions.
                    view.Width = grid.ColumnDefinitions[column].Width.Value;
                    view.Height = grid.RowDefinitions[row].Height.Value;

                    view.Margin = new System.Windows.Thickness(2, 2, 2, 2);
                    view.SetValue(Grid.RowProperty, row);
                    view.SetValue(Grid.ColumnProperty, column);

                    view.ToolTip = Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette[index].FullName;
                    view.Fill = Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette[index].MediaBrush;
                    view.MouseUp += new MouseButtonEventHandler(view_MouseUp);
                    view.MouseEnter += new MouseEventHandler(view_MouseEnter);
                    view.MouseLeave += new MouseEventHandler(view_MouseLeave);

                    // Tag holds the palette entry itself, and the hover and click handlers cast it
                    // back to report the color.
                    view.Tag = Palettes.SharedInstance(pptPresentation).CurrentSpotColorPalette[index];

                    // Add the interface element into the Grid cell 

                    grid.Children.Add(view);
                    index++;
                }
                // Skips the remaining tints of the base colors just shown, using the fixed 7
                // rather than the grid's column count. With 7 grid columns, row 0 uses entries 0
                // to 6 and index reaches 7. It then becomes 7 + 19 * 7 = 140, so row 1 starts at
                // entry 140.
                index = index + (numberOfTotalTints -1) * columns; // logic to skip for next base color

            }
        }
        #endregion

        #region Mouse/action handlers
        private void view_MouseLeave(object sender, MouseEventArgs e)
        {

            Rectangle r = (System.Windows.Shapes.Rectangle)sender;
            // Restores the plain look: no outline and the 2-unit margin set at creation.
            r.StrokeThickness = 0;
            r.Stroke = null;
            r.Margin = new System.Windows.Thickness(2, 2, 2, 2);

            if (colorSelectionChanged != null)
            {
                colorSelectionChanged.Invoke(this, null);
            }
        }

        private void view_MouseEnter(object sender, MouseEventArgs e)
        {

            Rectangle r = (System.Windows.Shapes.Rectangle)sender;
            r.Stroke = System.Windows.Media.Brushes.Chocolate;
            r.StrokeThickness = 2;
            r.Margin = new System.Windows.Thickness(0, 0, 0, 0);

            PrivoTecSpotColor color = (PrivoTecSpotColor)r.Tag;
            if (colorSelectionChanged != null)
            {
                colorSelectionChanged.Invoke(this, color);
            }
        }



        private void view_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle v = (Rectangle)sender;
            // Unhooking the hover handlers keeps the clicked swatch outlined and stops a later
            // leave from clearing the selection. The swatch clicked before gets them and its
            // plain look back.
            v.MouseLeave -= view_MouseLeave;
            v.MouseEnter -= view_MouseEnter;
            // Clicking the swatch that is already pinned skips the restore, so that swatch stays
            // pinned.
            if (selectedView != null && selectedView != v)
            {
                selectedView.MouseLeave += view_MouseLeave;
                selectedView.MouseEnter += view_MouseEnter;
                selectedView.StrokeThickness = 0;
                selectedView.Stroke = null;
                selectedView.Margin = new System.Windows.Thickness(2, 2, 2, 2);
            }
            selectedView = v;

            // Reports the clicked color, even when the same swatch is clicked again.
            PrivoTecSpotColor color = (PrivoTecSpotColor)v.Tag;
            if (colorSelectionChanged != null)
            {
                colorSelectionChanged.Invoke(this, color);
            }
        }
        #endregion
    }
}
