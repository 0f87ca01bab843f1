/*
 * Steps through a palette by index, fixing the count when created so entries added later are not
 * visited; Current reads through the palette indexer and returns null once past the end.
 */
using System.Collections;

namespace PrivoTec
{
	public class PrivoTecSpotColorPaletteEnumerator : IEnumerator
	{
		PrivoTecSpotColorPalette palette;

		int numItems;

		int currentItemIndex = -1;

		public object Current {
			get {
				if (currentItemIndex >= numItems)
				{
					return null;
				}
				return palette[currentItemIndex];
			}
		}

		public PrivoTecSpotColorPaletteEnumerator(PrivoTecSpotColorPalette p)
		{
			palette = p;
			numItems = (int)p.NumberOfSpotColors;
			currentItemIndex = -1;
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			currentItemIndex++;
			return currentItemIndex < numItems;
		}

		public void Reset()
		{
			currentItemIndex = -1;
		}
	}
}
