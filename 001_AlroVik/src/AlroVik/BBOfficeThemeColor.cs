/*
 * Holds one colour as 0–255 red, green and blue values. From these it derives packed RGB and BGR
 * integers, a hex string and WPF colour and brush objects. It can be built from a PrivoTec spot
 * colour, a System.Drawing colour or three integers.
 */
using System.Drawing;
using System.Windows.Media;
using PrivoTec;

namespace AlroVik
{
    public class BBOfficeThemeColor
    {
        private int _rgb, _bgr, _r, _g, _b;

        public BBOfficeThemeColor(PrivoTecSpotColor pc)
        {
            double[] x = pc.DeviceRGBColor.components;
            // Scales each 0..1 component to 0..255 and truncates the result, so 0.5 becomes 127.
            _r = (int)(x[0] * 255);
            _g = (int)(x[1] * 255);
            _b = (int)(x[2] * 255);
            _rgb = pc.RGB;
            _bgr = pc.BGR;
        }

        public BBOfficeThemeColor(System.Drawing.Color c)
        {
            _r = c.R;
            _g = c.G;
            _b = c.B;
            // Packs the channels as 0xRRGGBB, so R=0x12, G=0x34, B=0x56 gives RGB 0x123456 and BGR
            // 0x563412.
            _rgb = c.R * 65536 + c.G * 256 + c.B;
            _bgr = c.B * 65536 + c.G * 256 + c.R;
        } // public BBOfficeThemeColor(System.Drawing.Color c)

        /// <summary>
        /// There is no range check here, so r, g and b must lie in 0..255 for the packed values and
        /// byte casts to match.
        /// </summary>
        public BBOfficeThemeColor(int r, int g, int b)
        {
            _r = r;
            _g = g;
            _b = b;
            _rgb = r * 65536 + g * 256 + b;
            _bgr = b * 65536 + g * 256 + r;
        } // BBOfficeThemeColor(int r, int g, int b)

        public int RGB
        {
            get { return _rgb; }
        }
        public int BGR
        {
            get { return _bgr; }
        }
        public PrivoTecSpotColor GetZenviraColorInSpotColorPalette(PrivoTecSpotColorPalette palette)
        {
            // Matches on the packed 0xRRGGBB value.
            return palette.FindSpotColorByRGB(_rgb);
        }

        public string HTML
        {
            // Gives six uppercase hex digits with no '#', so (255,128,0) becomes "FF8000".
            get { return _r.ToString("X2") + _g.ToString("X2") + _b.ToString("X2"); }
        }

        public System.Windows.Media.Color MediaColor()
        {
            return System.Windows.Media.Color.FromRgb((byte)_r, (byte)_g, (byte)_b);
        }

        public System.Windows.Media.Brush MediaBrush()
        {
            return new SolidColorBrush(MediaColor());
        }

    } // public class BBOfficeThemeColor
} // namespace AlroVik
