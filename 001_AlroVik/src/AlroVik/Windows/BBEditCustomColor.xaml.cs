using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using AlroVik;
using PrivoTec;
#if WORD
using HostDocument = Microsoft.Office.Interop.Word.Document;
#else
using HostDocument = Microsoft.Office.Interop.PowerPoint.Presentation;
#endif
namespace AlroVik.Windows
{
    public partial class BBEditCustomColor : Window
    {
        private HostDocument document;
        private PrivoTecSpotColorPalette _palette;
        private PrivoTecSpotColor customColor;
        private uint custID;
        /// <summary>
        /// Edits the current palette's last entry, the custom colour, at index custID.
        /// </summary>
        public BBEditCustomColor(HostDocument pres)
        {
            this.InitializeComponent();
            document = pres;
            _palette = Palettes.SharedInstance(pres).CurrentSpotColorPalette;
            custID = _palette.NumberOfSpotColors - 1;
           customColor = _palette.GetSpotColorAtIndex(custID);
          
           textName.Text = customColor.Name;
           // Fixed eight decimals, then trailing zeros and the decimal mark are trimmed. For
           // example, 0.5 gives "50.00000000", which becomes "50". The comma trim covers cultures
           // whose decimal mark is a comma.
           textLabl.Text = (customColor.LabColor.components[0] * 100.0).ToString("0.00000000").TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()).TrimEnd(",".ToCharArray());
           textLaba.Text = (customColor.LabColor.components[1] * 255.0 - 128).ToString("0.00000000").TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()).TrimEnd(",".ToCharArray());
           textLabb.Text = (customColor.LabColor.components[2] * 255.0 - 128).ToString("0.00000000").TrimEnd("0".ToCharArray()).TrimEnd(".".ToCharArray()).TrimEnd(",".ToCharArray());



           // RGB is packed with red in the high byte. 0xFF8000 gives R 255, G 128, B 0.
           int value_R = customColor.RGB/256/256;
           int value_G = (customColor.RGB - value_R * 256 * 256) / 256;
           int value_B = customColor.RGB - value_R * 256 * 256 - value_G * 256;

           textR.Text = value_R.ToString();
           textG.Text = value_G.ToString();
           textB.Text = value_B.ToString();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
           
            this.Close();
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // A box that holds no number keeps the dialog open and saves nothing.
            double number;
            foreach (TextBox box in new TextBox[] { textLabl, textLaba, textLabb, textR, textG, textB })
                if (!double.TryParse(box.Text, out number))
                    return;

            double[] givenValues = new double[3] { 0, 0, 0 };
            givenValues[0] = Convert.ToDouble(textLabl.Text);
            givenValues[1] = Convert.ToDouble(textLaba.Text);
            givenValues[2] = Convert.ToDouble(textLabb.Text);

            double[] RGBColor = new double[3] { 0, 0, 0 };

            // Bytes become 0..1 fractions clamped to that range, so 300 gives 1 and -5 gives 0.
            RGBColor[0] = Convert.ToDouble(textR.Text)/255;
            RGBColor[1] = Convert.ToDouble(textG.Text)/255;
            RGBColor[2] = Convert.ToDouble(textB.Text)/255;
            for (int i = 0; i < 3; i++)
            {
                RGBColor[i] = RGBColor[i] > 1 ? 1 : RGBColor[i];
                RGBColor[i] = RGBColor[i] < 0 ? 0 : RGBColor[i];
            }

            // Lab is clamped to L 0..100 and a/b -128..127, and passed on in these display units.
            givenValues[0] = givenValues[0] < 0 ? 0 : givenValues[0];
            givenValues[0] = givenValues[0] > 100 ? 100 : givenValues[0];
            givenValues[1] = givenValues[1] < -128 ? -128 : givenValues[1];
            givenValues[1] = givenValues[1] > 127 ? 127 : givenValues[1];
            givenValues[2] = givenValues[2] < -128 ? -128 : givenValues[2];
            givenValues[2] = givenValues[2] > 127 ? 127 : givenValues[2];

            //-128-127, -128-127
            
            // The stored name always gets the "Custom " prefix.
            string newName = "Custom " + textName.Text;

            // The same index is edited in all three palettes, so each must hold the custom colour
            // at custID.
            _palette.EditSpotColor(newName, givenValues, RGBColor, custID);
            Palettes.SharedInstance(document).CoatedSpotColorPalette.EditSpotColor(newName, givenValues, RGBColor, custID);
            
            Palettes.SharedInstance(document).UncoatedSpotColorPalette.EditSpotColor(newName, givenValues, RGBColor, custID);
            
            // The settings keep the text as typed, not the clamped values sent to the palettes.
            AlroVikSettings.Set("CustomColorName", newName);
            AlroVikSettings.Set("CustomColorLabL", textLabl.Text);
            AlroVikSettings.Set("CustomColorLaba", textLaba.Text);
            AlroVikSettings.Set("CustomColorLabb", textLabb.Text);
            AlroVikSettings.Set("CustomColorR", textR.Text);
            AlroVikSettings.Set("CustomColorG", textG.Text);
            AlroVikSettings.Set("CustomColorB", textB.Text);
            this.Close();
        }


    }
}
