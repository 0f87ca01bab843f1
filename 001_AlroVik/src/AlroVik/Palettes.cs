/*
 * Keeps one set of spot color palettes for each PowerPoint presentation, built on two static
 * palettes, coated and uncoated, that are loaded once from embedded resources. SharedInstance must
 * be called first. On its first call it creates both palettes, writes the custom color from
 * AlroVikSettings into the last entry of each, and creates the presentation map. Later calls only
 * create or return the per-presentation object. Each instance has its own current palette, recent
 * colors and listeners, but lookups go through the shared static palettes, so a custom color edit
 * is seen by every presentation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivoTec;
using Microsoft.Office.Interop.PowerPoint;

namespace AlroVik {
	/// <summary>
	/// Provides access to currently available PrivoTecSpotColorPalettes and handles state around which palette is currently active and
	/// to what color palette changes. Also tracks the "recent" set of colors 
	/// </summary>
	public class Palettes {
		/// <summary>
		/// Starts as the shared coated palette. CurrentSpotColorPalette can set it to any palette,
		/// not only the two shared ones.
		/// </summary>
		private PrivoTecSpotColorPalette currentPalette;

		//Shared palettes. These should only be defined once and are retained thoughout the life of the app
		static PrivoTecSpotColorPalette coatedSpotColorPalette;
		static PrivoTecSpotColorPalette uncoatedSpotColorPalette;
		/// <summary>
		/// Holds the coated palette, then the uncoated one, in the order SharedInstance adds them.
		/// </summary>
		static List<PrivoTecSpotColorPalette> spotColorPalettes;
		private List<PrivoTecSpotColor> recentColors = new List<PrivoTecSpotColor>();
		/// <summary>
		/// Listeners are called with no arguments by the CurrentSpotColorPalette setter after every
		/// assignment, including one that assigns the same palette again.
		/// </summary>
		private List<CurrentSpotColorPaletteChanged> delegates = new List<CurrentSpotColorPaletteChanged>();

		//Per-pres instances of one of these
		static Dictionary<Presentation, Palettes> _palettesMap;

		/// <summary>
		/// Private, so instances come only from SharedInstance, which has already loaded
		/// coatedSpotColorPalette before this runs.
		/// </summary>
		private Palettes() {
			currentPalette = coatedSpotColorPalette;
		}

		public void AddDelegate(CurrentSpotColorPaletteChanged d) {
			delegates.Add(d);
		}
		public void RemoveDelegate(CurrentSpotColorPaletteChanged d) {
			delegates.Remove(d);
		}

		/// <summary>
		/// Reads the map that SharedInstance creates on its first call, so it relies on
		/// SharedInstance having run once.
		/// </summary>
		public static bool HasInstance(Presentation pres) {
			return _palettesMap.ContainsKey(pres);
		}
		/// <summary>
		/// Once the entry is dropped, the next SharedInstance call for pres builds a fresh instance
		/// with the coated palette current and no recent colors or listeners.
		/// </summary>
		public static void RemoveInstance(Presentation pres) {
			if (_palettesMap.ContainsKey(pres)) {
				_palettesMap.Remove(pres);
			}
		}

		/// <summary>
		/// Create a palettes using a given presentation's custom color settings
		/// </summary>
		/// <param name="pres">Presentation to extract the custom color settings of</param>
		/// <returns>this</returns>
		public static Palettes SharedInstance(Presentation pres) {
				
			// A null map marks first use. The palettes and the map are built together in this
			// block, and the map is assigned last.
			if (_palettesMap == null) {

				//create the lists...
				spotColorPalettes = new List<PrivoTecSpotColorPalette>();

				//Create the Coated Swatch Book...
				coatedSpotColorPalette = PrivoTecSpotColorPalette.PaletteWithData(GalsaLio.Properties.Resources.ZenviraSolidCoated);

				//Create the Custom Color if it doesn't exist
				string customColor = "";
				try {
					customColor = (string)AlroVikSettings.Get("CustomColorName");
					double[] lab = new double[3];
					double[] rgb = new double[3];
					lab[0] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLabL"));
					lab[1] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLaba"));
					lab[2] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLabb"));
					// Settings hold RGB as 0–255 text and the palette receives fractions: for
					// example, "128" becomes 128 / 255 ≈ 0.502.
					rgb[0] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorR")) / 255;
					rgb[1] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorG")) / 255;
					rgb[2] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorB")) / 255;
					// The custom color overwrites the palette's last entry rather than adding a
					// new one.
					coatedSpotColorPalette.EditSpotColor(customColor, lab, rgb, coatedSpotColorPalette.NumberOfSpotColors-1);
				} catch (KeyNotFoundException) {
					// If any one key is missing, all seven settings are reset, so a stored name is
					// replaced by this default too.
					customColor = "Custom ";
					double[] labCustomColor = new double[3];
					double[] rgbCustomColor = new double[3];
					labCustomColor[0] = 0;
					labCustomColor[1] = 0;
					labCustomColor[2] = 0;
					rgbCustomColor[0] = 0;
					rgbCustomColor[1] = 0;
					rgbCustomColor[2] = 0;
					coatedSpotColorPalette.EditSpotColor(customColor, labCustomColor, rgbCustomColor, coatedSpotColorPalette.NumberOfSpotColors-1);
					// Because these defaults are written here, the uncoated block below finds
					// every key on first run and reads "0" for each component, giving the same
					// all-zero custom color.
					AlroVikSettings.Set("CustomColorName", customColor);
					AlroVikSettings.Set("CustomColorLabL", "0");
					AlroVikSettings.Set("CustomColorLaba", "0");
					AlroVikSettings.Set("CustomColorLabb", "0");
					AlroVikSettings.Set("CustomColorR", "0");
					AlroVikSettings.Set("CustomColorG", "0");
					AlroVikSettings.Set("CustomColorB", "0");
				}
				spotColorPalettes.Add(coatedSpotColorPalette);

				//Create the Uncoated Swatch Book
				uncoatedSpotColorPalette = PrivoTecSpotColorPalette.PaletteWithData(GalsaLio.Properties.Resources.ZenviraSolidUncoated);

				//Create the Custom Color
				try {
					customColor = (string)AlroVikSettings.Get("CustomColorName");
					double[] labCustomColor = new double[3];
					double[] rgbCustomColor = new double[3];
					labCustomColor[0] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLabL"));
					labCustomColor[1] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLaba"));
					labCustomColor[2] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorLabb"));
					rgbCustomColor[0] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorR")) / 255;
					rgbCustomColor[1] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorG")) / 255;
					rgbCustomColor[2] = Convert.ToDouble((string)AlroVikSettings.Get("CustomColorB")) / 255;
					uncoatedSpotColorPalette.EditSpotColor(customColor, labCustomColor, rgbCustomColor, uncoatedSpotColorPalette.NumberOfSpotColors-1);
				} catch (KeyNotFoundException) {
					customColor = "Custom ";
					double[] labCustomColor = new double[3];
					double[] rgbCustomColor = new double[3];
					labCustomColor[0] = 0;
					labCustomColor[1] = 0;
					labCustomColor[2] = 0;
					rgbCustomColor[0] = 0;
					rgbCustomColor[1] = 0;
					rgbCustomColor[2] = 0;
					uncoatedSpotColorPalette.EditSpotColor(customColor, labCustomColor, rgbCustomColor, uncoatedSpotColorPalette.NumberOfSpotColors-1);
					AlroVikSettings.Set("CustomColorName", customColor);
					AlroVikSettings.Set("CustomColorLabL", "0");
					AlroVikSettings.Set("CustomColorLaba", "0");
					AlroVikSettings.Set("CustomColorLabb", "0");
					AlroVikSettings.Set("CustomColorR", "0");
					AlroVikSettings.Set("CustomColorG", "0");
					AlroVikSettings.Set("CustomColorB", "0");
				}
				spotColorPalettes.Add(uncoatedSpotColorPalette);

				// Assigned only after both palettes are ready, so any later call that sees a
				// non-null map can rely on them.
				_palettesMap = new Dictionary<Presentation, Palettes>();
			}

			if (!_palettesMap.ContainsKey(pres)) {
				Palettes palettes = new Palettes();
				_palettesMap[pres] = palettes;
			}

			return _palettesMap[pres];
		}

		public void ClearRecentColors() {
			recentColors.Clear();
		}

		public List<PrivoTecSpotColor> RecentSpotColors {
			get { return recentColors; }
		}

		/// <summary>
		/// Prunes recentColors and pushes color to the "front" of the recents queue
		/// </summary>
		/// <param name="color">The color to make recent</param>
		public void AddRecentSpotColor(PrivoTecSpotColor color) {
			// Null is ignored. An existing entry is moved rather than duplicated, using the list's
			// equality check. Trimming runs before the insert, so the list can reach six entries:
			// with six entries and a new color, one is dropped to leave five, and the insert makes
			// six again. With a color already at index 3 of four entries, it is removed to leave
			// three, then inserted at index 0 to give four.
			if (color != null) {
				if (recentColors.Contains(color)) {
					recentColors.Remove(color);
				}
				while (recentColors.Count > 5) {
					recentColors.RemoveAt(recentColors.Count - 1);
				}
				recentColors.Insert(0, color);
			}
		}

		public PrivoTecSpotColor FindSpotColorInAnyListByBGR(int bgr) {
			// Coated is searched first, so a BGR value present in both palettes returns the coated
			// entry. The result is null when neither palette has it.
			PrivoTecSpotColor spotColor = coatedSpotColorPalette.FindSpotColorByBGR(bgr);
			if (spotColor != null) {
				return spotColor;
			}
			return uncoatedSpotColorPalette.FindSpotColorByBGR(bgr);
		}

		public PrivoTecSpotColor FindSpotColorByNumberInCurrentSpotColorPalette(String number) {
			return currentPalette.FindSpotColorByNumber(number);
		}

		public PrivoTecSpotColor FindSpotColorInOtherSpotColorPaletteByBGR(int bgr) {
			// Uses reference comparison: if the current palette is neither shared palette, the
			// result is null.
			if (currentPalette == coatedSpotColorPalette) {
				return uncoatedSpotColorPalette.FindSpotColorByBGR(bgr);
			} else if (currentPalette == uncoatedSpotColorPalette) {
				return coatedSpotColorPalette.FindSpotColorByBGR(bgr);
			}
			return null;
		}

		public PrivoTecSpotColorPalette CoatedSpotColorPalette {
			get { return coatedSpotColorPalette; }
		}

		public PrivoTecSpotColorPalette UncoatedSpotColorPalette {
			get { return uncoatedSpotColorPalette; }
		}

		public List<PrivoTecSpotColorPalette> SpotColorPalettes {
			get { return spotColorPalettes; }
		}

		public PrivoTecSpotColorPalette CurrentSpotColorPalette {
			get {
				return currentPalette;
			}
			set {
				currentPalette = value;
				// Listeners are copied first so that a listener adding or removing itself during
				// its callback does not change the list being enumerated, which would throw.
				var notificationList = new List<CurrentSpotColorPaletteChanged>();
				foreach (var d in delegates) {
					notificationList.Add(d);
				}
				foreach (var d in notificationList) {
					d();
				}
			}
		}
		public delegate void CurrentSpotColorPaletteChanged();
	}
}
