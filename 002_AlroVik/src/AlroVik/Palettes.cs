/*
 * Gives each Word document its own Palettes object, and all of them share two static spot-colour
 * palettes, coated and uncoated. The first SharedInstance call loads both palettes from resources.
 * In each palette it overwrites the last slot with a custom colour read from settings, or writes
 * black defaults to settings when a key is missing. Each per-document object tracks a current
 * palette, which starts as coated, a short recent-colour list, and callbacks that run when the
 * current palette is set. HasInstance and RemoveInstance read the static map, so SharedInstance
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivoTec;
using _Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using GalsaLio;
using System.Globalization;

namespace AlroVik
{
    public class Palettes
    {
        static PrivoTecSpotColorPalette coatedSpotColorPalette = null;
        static PrivoTecSpotColorPalette uncoatedSpotColorPalette = null;
        static List<PrivoTecSpotColorPalette> spotColorPalettes = null;
        /// <summary>
        /// Stays null until the first SharedInstance call finishes loading, so it also serves as
        /// the "palettes already loaded" flag.
        /// </summary>
        static Dictionary<Microsoft.Office.Interop.Word.Document, Palettes> _palettesMap = null;
        /// <summary>
        /// Parameterless callback; the CurrentSpotColorPalette setter invokes every registered one.
        /// </summary>
        public delegate void CurrentSpotColorPaletteChanged();

        private PrivoTecSpotColorPalette currentPalette = null;
        private List<PrivoTecSpotColor> recentColors = new List<PrivoTecSpotColor>();
        private List<CurrentSpotColorPaletteChanged> delegates = new List<CurrentSpotColorPaletteChanged>();

		public static bool HasInstance(Microsoft.Office.Interop.Word.Document pres)
		{
			// Throws NullReferenceException if called before any SharedInstance call has created
			// the map.
			return _palettesMap.ContainsKey(pres);
		}
		public static void RemoveInstance(Microsoft.Office.Interop.Word.Document pres)
		{
			// Does nothing for an unknown document. The shared static palettes stay loaded after
			// removal.
			if(_palettesMap.ContainsKey(pres))
			{
				_palettesMap.Remove(pres);	
			}
		}
		// This method returns the value with the locale decimal separator.
		public static string strLocale (string nbr)
		{
			var formatInfo = System.Globalization.NumberFormatInfo.GetInstance(System.Globalization.CultureInfo.CurrentCulture);
            string decimalSeparator = formatInfo.CurrencyDecimalSeparator;
            string nbrLocale = nbr;
            // A string that already contains the separator is returned unchanged. Otherwise every
            // '.' becomes ',' when the separator is ",", and every ',' becomes '.' in other
            // cultures. For example, "12.5" becomes "12,5" under a comma culture. nbr must not be
            // null.
            if (nbr.Contains(decimalSeparator) == false)
            {
                if (decimalSeparator == ",")
                    nbrLocale = nbr.Replace('.', ',');
                else
                    nbrLocale = nbr.Replace(',', '.');
			}
			return nbrLocale;
		}
        public static Palettes SharedInstance(Microsoft.Office.Interop.Word.Document pres)
        {
            // One-time load of both palettes. Every later call skips straight to the per-document
            // lookup.
            if (_palettesMap == null)
            {
				PrivoTecBase.Log("In SharedInstance:");
                spotColorPalettes = new List<PrivoTecSpotColorPalette>();
				PrivoTecBase.Log("In SharedInstance:");
				coatedSpotColorPalette = PrivoTecSpotColorPalette.PaletteWithData(GalsaLio.Properties.Resources.ZenviraSolidCoated);
                // This check only logs the outcome; loading continues either way.
                if (coatedSpotColorPalette == null)
                {
                    PrivoTecBase.Log("coatedSpotColorPalette not initialized");
                }
                else
                {
                    PrivoTecBase.Log("coatedSpotColorPalette ok");
                }
                string customName = "";
                // Settings hold the custom colour as strings: Lab components plus R, G and B on a
                // 0–255 scale. A missing key raises KeyNotFoundException, which the catch below
                // handles.
                try
                {
					PrivoTecBase.Log("try");
					customName = (string)AlroVikSettings.Get("CustomColorName");
					PrivoTecBase.Log("try");
                    double[] customLab = new double[3];
					PrivoTecBase.Log("try");
                    double[] customRGB = new double[3];
					PrivoTecBase.Log("try");
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorLabL"));
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorLaba"));
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorLabb"));
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorR"));
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorG"));
					PrivoTecBase.Log((string)AlroVikSettings.Get("CustomColorB"));
					customLab [0] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorLabL")));
                    customLab [1] = Convert.ToDouble (Palettes.strLocale((string)AlroVikSettings.Get ("CustomColorLaba")));
                    customLab [2] = Convert.ToDouble (Palettes.strLocale((string)AlroVikSettings.Get ("CustomColorLabb")));
					// RGB is scaled to 0–1. For example, a stored "128" becomes 128 / 255 ≈ 0.502.
					customRGB [0] = Convert.ToDouble (Palettes.strLocale((string)AlroVikSettings.Get ("CustomColorR"))) / 255.0;
                    customRGB [1] = Convert.ToDouble (Palettes.strLocale((string)AlroVikSettings.Get ("CustomColorG"))) / 255.0;
                    customRGB [2] = Convert.ToDouble (Palettes.strLocale((string)AlroVikSettings.Get ("CustomColorB"))) / 255.0;
					PrivoTecBase.Log("try");
					// The custom colour replaces the palette's last entry, at index
					// NumberOfSpotColors - 1.
					coatedSpotColorPalette.EditSpotColor(customName, customLab, customRGB, coatedSpotColorPalette.NumberOfSpotColors - 1);
					PrivoTecBase.Log("try");
				}
                catch (KeyNotFoundException)
                {
					PrivoTecBase.Log("KeyNotFoundException");
					// The default is the name "Custom " (with a trailing space) and black, with
					// every Lab and RGB value at 0.
					customName = @"Custom ";
					PrivoTecBase.Log("KeyNotFoundException");
					double[] customLab = new double[3];
                    double[] customRGB = new double[3];
                    customLab[0] = 0.0;
                    customLab[1] = 0.0;
                    customLab[2] = 0.0;
                    customRGB[0] = 0.0;
                    customRGB[1] = 0.0;
                    customRGB[2] = 0.0;
					coatedSpotColorPalette.EditSpotColor(customName, customLab, customRGB, coatedSpotColorPalette.NumberOfSpotColors - 1);
					PrivoTecBase.Log("KeyNotFoundException");
					// Writes the defaults back so the next read finds every key. This usually lets
					// the uncoated block below take its try path.
					AlroVikSettings.Set("CustomColorName", customName);
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorLabL", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorLaba", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorLabb", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorR", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorG", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
					AlroVikSettings.Set("CustomColorB", Convert.ToString(0));
					PrivoTecBase.Log("KeyNotFoundException");
				}
				PrivoTecBase.Log("In SharedInstance:");
				// Coated is added first, so SpotColorPalettes[0] is coated and [1] is uncoated.
				spotColorPalettes.Add(coatedSpotColorPalette);
				PrivoTecBase.Log("In SharedInstance:");
				uncoatedSpotColorPalette = PrivoTecSpotColorPalette.PaletteWithData(GalsaLio.Properties.Resources.ZenviraSolidUncoated);
				PrivoTecBase.Log("In SharedInstance:");
				// Same custom-slot handling as the coated block, applied to the uncoated palette's
				// last entry.
				try
				{
					customName = (string)AlroVikSettings.Get("CustomColorName");
					double[] customLab = new double[3];
					double[] customRGB = new double[3];
                    customLab[0] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorLabL")));
                    customLab[1] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorLaba")));
                    customLab[2] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorLabb")));
                    customRGB[0] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorR"))) / 255.0;
                    customRGB[1] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorG"))) / 255.0;
                    customRGB[2] = Convert.ToDouble(Palettes.strLocale((string)AlroVikSettings.Get("CustomColorB"))) / 255.0;
					uncoatedSpotColorPalette.EditSpotColor(customName, customLab, customRGB, uncoatedSpotColorPalette.NumberOfSpotColors - 1);
				}
				catch (KeyNotFoundException)
				{
					customName = @"Custom ";
					double[] customLab = new double[3];
					double[] customRGB = new double[3];
					customLab[0] = 0.0;
					customLab[1] = 0.0;
					customLab[2] = 0.0;
					customRGB[0] = 0.0;
					customRGB[1] = 0.0;
					customRGB[2] = 0.0;
					uncoatedSpotColorPalette.EditSpotColor(customName, customLab, customRGB, uncoatedSpotColorPalette.NumberOfSpotColors - 1);
					AlroVikSettings.Set("CustomColorName", customName);
					AlroVikSettings.Set("CustomColorLabL", Convert.ToString(0));
					AlroVikSettings.Set("CustomColorLaba", Convert.ToString(0));
					AlroVikSettings.Set("CustomColorLabb", Convert.ToString(0));
					AlroVikSettings.Set("CustomColorR", Convert.ToString(0));
					AlroVikSettings.Set("CustomColorG", Convert.ToString(0));
					AlroVikSettings.Set("CustomColorB", Convert.ToString(0));
				}
				PrivoTecBase.Log("In SharedInstance:");
				spotColorPalettes.Add(uncoatedSpotColorPalette);
				PrivoTecBase.Log("In SharedInstance:");

                // Created only after both palettes are ready, because a non-null map means the
                // load is done.
                _palettesMap = new Dictionary<Microsoft.Office.Interop.Word.Document, Palettes>();
                
				PrivoTecBase.Log("In SharedInstance:");
			}
            // The first request for a document creates its object, and later requests return the
            // same object.
            if (!_palettesMap.ContainsKey(pres))
            {
                Palettes p = new Palettes();
                _palettesMap[pres] = p;
            }
			PrivoTecBase.Log("In SharedInstance:");
			return _palettesMap[pres];
        }

        /// <summary>
        /// Private, so instances come only from SharedInstance. Each starts with the coated palette
        /// as current.
        /// </summary>
        private Palettes()
        {
            currentPalette = coatedSpotColorPalette;
        }

        /// <summary>
        /// Duplicates are allowed; a delegate added twice is invoked twice per palette change.
        /// </summary>
        public void AddDelegate(CurrentSpotColorPaletteChanged d)
        {
            delegates.Add(d);
        }

        /// <summary>
        /// List.Remove drops only the first matching occurrence.
        /// </summary>
        public void RemoveDelegate(CurrentSpotColorPaletteChanged d)
        {
            delegates.Remove(d);
        }

        public void ClearRecentColors()
        {
            recentColors.Clear();
        }

        public List<PrivoTecSpotColor> RecentSpotColors
        {
            get { return recentColors; }
        }

        /// <summary>
        /// Null is ignored. An existing entry is moved to the front instead of being duplicated.
        /// </summary>
        public void AddRecentSpotColor(PrivoTecSpotColor color)
        {
            if (color != null)
            {
                if (recentColors.Contains(color))
                {
                    recentColors.Remove(color);
                }

                // Trimming runs before the insert, so the list can hold up to six colours. With 6
                // entries, one is dropped to reach 5, and the insert brings it back to 6.
                while (recentColors.Count > 5)
                {
                    recentColors.RemoveAt(recentColors.Count - 1);
                }

                recentColors.Insert(0, color);
            }
        }

        /// <summary>
        /// Searches coated first; if that finds nothing, it returns whatever the uncoated search
        /// returns.
        /// </summary>
        public PrivoTecSpotColor FindSpotColorInAnyListByBGR(int bgr)
        {
            PrivoTecSpotColor c = coatedSpotColorPalette.FindSpotColorByBGR(bgr);
            if (c != null)
            {
                return c;
            }

            return uncoatedSpotColorPalette.FindSpotColorByBGR(bgr);
        }

        public PrivoTecSpotColor FindSpotColorByNumberInCurrentSpotColorPalette(string number)
        {
            return currentPalette.FindSpotColorByNumber(number);
        }

        public PrivoTecSpotColor FindSpotColorInOtherSpotColorPaletteByBGR(int bgr)
        {
            // search for the spot in the opposite direction

            if (currentPalette == coatedSpotColorPalette)
            {
                // Uses a reference comparison against the two shared palettes.
                return uncoatedSpotColorPalette.FindSpotColorByBGR(bgr);
            }

            if (currentPalette == uncoatedSpotColorPalette)
            {
                return coatedSpotColorPalette.FindSpotColorByBGR(bgr);
            }

            // Reached only when the current palette has been set to neither shared palette.
            return null;
        }

        public PrivoTecSpotColorPalette CoatedSpotColorPalette
        {
            get { return coatedSpotColorPalette; }
        }

        public PrivoTecSpotColorPalette UncoatedSpotColorPalette
        {
            get { return uncoatedSpotColorPalette; }
        }

        public List<PrivoTecSpotColorPalette> SpotColorPalettes
        {
            get { return spotColorPalettes; }
        }

        /// <summary>
        /// Every document's object returns the same shared palettes. Only this current selection
        /// differs per document.
        /// </summary>
        public PrivoTecSpotColorPalette CurrentSpotColorPalette
        {
            get { return currentPalette; }
            set
            {
                currentPalette = value;
                // Callbacks run on a copy, so one that adds or removes delegates does not change
                // the list being enumerated. Callbacks run on every set, even when the value is
                // unchanged.
                List<CurrentSpotColorPaletteChanged> delegatesCopy = new List<CurrentSpotColorPaletteChanged>();
                foreach (CurrentSpotColorPaletteChanged d in delegates)
                {
                    delegatesCopy.Add(d);
                }
                foreach (CurrentSpotColorPaletteChanged d in delegatesCopy)
                {
                    d();
                }
            }
        }
    }
}
