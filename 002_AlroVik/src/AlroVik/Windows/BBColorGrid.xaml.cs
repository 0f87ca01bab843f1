/*
 * Fills a grid with one clickable colour swatch per cell, taking each swatch's fill, tooltip and
 * tag from the shared spot colour palette of the Word document passed in. Hovering outlines a
 * swatch and reports its colour through colorSelectionChanged, leaving clears the outline and
 * reports null, and clicking pins the outline on that swatch until another one is clicked.
 */
using PrivoTec;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlroVik.Windows
{
	public partial class BBColorGrid : UserControl
	{
		public delegate void ColorSelectionHandler(object sender, PrivoTecSpotColor color);

		/// <summary>
		/// Listeners get a colour on enter and on click but null on leave, so they must accept
		/// null.
		/// </summary>
		public BBColorGrid.ColorSelectionHandler colorSelectionChanged;
		private Microsoft.Office.Interop.Word.Document document;
		private Rectangle selectedRec;
		public BBColorGrid(Microsoft.Office.Interop.Word.Document pres)
		{
			InitializeComponent();
			document = pres;

			int rowCount = grid.RowDefinitions.Count;
			int colCount = grid.ColumnDefinitions.Count;

			int count = 0;
			int gapOfSecondaries = 20;

			// count walks the palette row by row: it rises by one per cell, then jumps by (20 - 1)
			// * 7 = 133 at each row end, so with 7 columns row 0 reads entries 0 to 6 and row 1
			// starts at 140.
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < colCount; j++)
				{
					Rectangle rec = new Rectangle();
					rec.Width = grid.ColumnDefinitions[j].Width.Value;
					rec.Height = grid.RowDefinitions[i].Height.Value;

					rec.Margin = new Thickness(2, 2, 2, 2);

					rec.SetValue(Grid.RowProperty, i);
					rec.SetValue(Grid.ColumnProperty, j);

					rec.ToolTip = AlroVik.Palettes.SharedInstance(document).CurrentSpotColorPalette[count].FullName;
					rec.Fill = AlroVik.Palettes.SharedInstance(document).CurrentSpotColorPalette[count].MediaBrush;

					rec.MouseUp += view_MouseUp;
					rec.MouseEnter += view_MouseEnter;
					rec.MouseLeave += view_MouseLeave;

					// The tag carries the colour itself, so the mouse handlers can report it
					// without looking it up again.
					rec.Tag = AlroVik.Palettes.SharedInstance(document).CurrentSpotColorPalette[count];

					this.grid.Children.Add(rec);
					count++;
				}
				count += (gapOfSecondaries - 1) * 7;
			}
		}

		private void view_MouseLeave(object sender, MouseEventArgs e)
		{
			Rectangle rec = ((Rectangle)sender);

			rec.StrokeThickness = 0;
			rec.Stroke = null;
			rec.Margin = new Thickness(2, 2, 2, 2);
			if (colorSelectionChanged != null)
				colorSelectionChanged(this, null);
		}

		private void view_MouseEnter(object sender, MouseEventArgs e)
		{
			Rectangle rec = ((Rectangle)sender);
			rec.Stroke = Brushes.Chocolate;
			rec.StrokeThickness = 2;
			rec.Margin = new Thickness(0, 0, 0, 0);

			PrivoTecSpotColor color = (PrivoTecSpotColor)rec.Tag;
			if (colorSelectionChanged != null)
				colorSelectionChanged(this, color);
		}

		private void view_MouseUp(object sender, MouseButtonEventArgs e)
		{
			Rectangle rec = ((Rectangle)sender);

			// Once clicked, the swatch stops reacting to hover, so its highlight stays and leaving
			// it reports nothing. The swatch clicked before reacts again and loses its highlight.
			rec.MouseLeave -= view_MouseLeave;
			rec.MouseEnter -= view_MouseEnter;
			// Clicking the already selected swatch again leaves it pinned, since its handlers are
			// not put back.
			if (selectedRec != null && selectedRec != rec)
			{
				selectedRec.MouseLeave += view_MouseLeave;
				selectedRec.MouseEnter += view_MouseEnter;
				selectedRec.StrokeThickness = 0;
				selectedRec.Stroke = null;
				selectedRec.Margin = new Thickness(2, 2, 2, 2);
			}
			selectedRec = rec;

			PrivoTecSpotColor color = (PrivoTecSpotColor)rec.Tag;
			if (colorSelectionChanged != null)
				colorSelectionChanged(this, color);
		}
	}
}
