/*
 * Holds an Office color scheme of twelve named colors and reads it from and writes it to a
 * theme-colors XML file. BBOfficeThemeColor stores one color twice: as separate channels and as
 * packed RGB and BGR integers. It converts that color to hex text, to WPF colors and to palette
 * entries. BBOfficeTheme loads a clrScheme document into its twelve color fields, exposes them by
 * index 0–11 for palette lookups, and saves them under the user's custom theme folder. The static
 * helpers list built-in and custom themes by loading every XML file found in each folder, and they
 * drop any file that fails to load.
 */
using PrivoTec;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;

namespace AlroVik
{
    /// <summary>
    /// One color kept both as channels and as packed integers; only the constructors assign the
    /// fields, so an instance never changes after it is built.
    /// </summary>
    public class BBOfficeThemeColor
    {
        /// <summary>
        /// _rgb puts red in the high byte and _bgr puts blue there; for the spot-color constructor
        /// both are copied from the source color rather than rebuilt from the truncated channels.
        /// </summary>
        private int _rgb;
        private int _bgr;
        private int _r;
        private int _g;
        private int _b;

        public BBOfficeThemeColor(PrivoTecSpotColor pc)
        {
            // Components are scaled by 255 and truncated, so 0.5 becomes 127 and 1.0 becomes 255;
            // three components are read, so the device color must supply at least that many.
            double[] c = pc.DeviceRGBColor.components;
            
            _r = (int)(c[0] * 255.0);
            _g = (int)(c[1] * 255.0);
            _b = (int)(c[2] * 255.0);

            _rgb = pc.RGB;
            _bgr = pc.BGR;
        }

        public BBOfficeThemeColor(System.Drawing.Color c)
        {
            _r = c.R;
            _g = c.G;
            _b = c.B;

            // Packs red into bits 16–23, green into 8–15 and blue into 0–7: (255,128,0) gives
            // 16744448 (0xFF8000), and the BGR line below gives 33023 (0x0080FF).
            _rgb = (65536 * c.R) + (256 * c.G) + c.B;
            _bgr = (65536 * c.B) + (256 * c.G) + c.R;
        }

        public BBOfficeThemeColor(int r,int g,int b)
        {
            _r = r;
            _g = g;
            _b = b;

            _rgb = (65536 * r) + (256 * g) + b;
            _bgr = (65536 * b) + (256 * g) + r;
        }

        public int RGB
        {
            get { return _rgb; }
        }

        public int BGR
        {
            get { return _bgr; }
        }

        /// <summary>
        /// The lookup uses only the packed RGB value, so the entry returned depends entirely on how
        /// the palette matches that integer.
        /// </summary>
        public PrivoTecSpotColor GetZenviraColorInSpotColorPalette(PrivoTecSpotColorPalette palette)
        {
            return palette.FindSpotColorByRGB(_rgb);
        }

        public string HTML
        {
            get 
            {
                // Two uppercase hex digits per channel with no leading #: (255,128,0) gives
                // FF8000. SaveAs writes this text as the srgbClr val, and ColorFromLocalName adds
                // the # back when reading.
                return _r.ToString("X2") + _g.ToString("X2") + _b.ToString("X2");
            }
        }

        public System.Windows.Media.Color MediaColor()
        {
            return System.Windows.Media.Color.FromRgb((byte)_r, (byte)_g, (byte)_b);
        }

        /// <summary>
        /// Each call builds a new brush from the current channels.
        /// </summary>
        public System.Windows.Media.Brush MediaBrush()
        {
            return new System.Windows.Media.SolidColorBrush(MediaColor());
        }
    }

    /// <summary>
    /// A color scheme with twelve public color fields that callers may replace directly or through
    /// the index methods. The name and the user flag are set only by Load and ThemeFromFilename.
    /// </summary>
    public class BBOfficeTheme
    {
        /// <summary>
        /// Maps indexes 0–11 to the scheme slots in file order (dk1, lt1, dk2, lt2, accent1–6,
        /// hlink, folHlink) and returns the palette's match for that slot; any other index returns
        /// null.
        /// </summary>
        public PrivoTecSpotColor GetZenviraColorAtIndex(int index, PrivoTecSpotColorPalette palette)
        {
            switch (index)
            {
                case 0:
                    return this.Dark1Color.GetZenviraColorInSpotColorPalette(palette);
                case 1:
                    return this.Light1Color.GetZenviraColorInSpotColorPalette(palette);
                case 2:
                    return this.Dark2Color.GetZenviraColorInSpotColorPalette(palette);
                case 3:
                    return this.Light2Color.GetZenviraColorInSpotColorPalette(palette);
                case 4:
                    return this.Accent1Color.GetZenviraColorInSpotColorPalette(palette);
                case 5:
                    return this.Accent2Color.GetZenviraColorInSpotColorPalette(palette);
                case 6:
                    return this.Accent3Color.GetZenviraColorInSpotColorPalette(palette);
                case 7:
                    return this.Accent4Color.GetZenviraColorInSpotColorPalette(palette);
                case 8:
                    return this.Accent5Color.GetZenviraColorInSpotColorPalette(palette);
                case 9:
                    return this.Accent6Color.GetZenviraColorInSpotColorPalette(palette);
                case 10:
                    return this.HyperlinkColor.GetZenviraColorInSpotColorPalette(palette);
                case 11:
                    return this.FollowedHyperlinkColor.GetZenviraColorInSpotColorPalette(palette);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Uses the same index-to-slot mapping as GetZenviraColorAtIndex and replaces the slot with
        /// a new color built from the spot color; an index outside 0–11 reaches default and changes
        /// nothing.
        /// </summary>
        public void SetZenviraColorAtIndex(int index, PrivoTecSpotColor pc)
        {
            switch (index)
            {
                default:
                    break;
                case 0:
                    this.Dark1Color = new BBOfficeThemeColor(pc);
                    break;
                case 1:
                    this.Light1Color = new BBOfficeThemeColor(pc);
                    break;
                case 2:
                    this.Dark2Color = new BBOfficeThemeColor(pc);
                    break;
                case 3:
                    this.Light2Color = new BBOfficeThemeColor(pc);
                    break;
                case 4:
                    this.Accent1Color = new BBOfficeThemeColor(pc);
                    break;
                case 5:
                    this.Accent2Color = new BBOfficeThemeColor(pc);
                    break;
                case 6:
                    this.Accent3Color = new BBOfficeThemeColor(pc);
                    break;
                case 7:
                    this.Accent4Color = new BBOfficeThemeColor(pc);
                    break;
                case 8:
                    this.Accent5Color = new BBOfficeThemeColor(pc);
                    break;
                case 9:
                    this.Accent6Color = new BBOfficeThemeColor(pc);
                    break;
                case 10:
                    this.HyperlinkColor = new BBOfficeThemeColor(pc);
                    break;
                case 11:
                    this.FollowedHyperlinkColor = new BBOfficeThemeColor(pc);
                    break;
            }
        }

        /// <summary>
        /// Namespace used both to find elements in Load and to qualify every element SaveAs writes.
        /// </summary>
        private string _themeNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";
        /// <summary>
        /// Stays empty until Load reads the scheme's name attribute.
        /// </summary>
        private string _name = "";
        /// <summary>
        /// Load sets this before parsing, so it holds the path even when loading fails; it is null
        /// for a theme that was never loaded.
        /// </summary>
        private string _filename;
        private bool _isUserTheme;
        /// <summary>
        /// All twelve slots start as white and keep that value until Load or SetZenviraColorAtIndex
        /// replaces them.
        /// </summary>
        public BBOfficeThemeColor Dark1Color = new BBOfficeThemeColor(255,255,255);
        public BBOfficeThemeColor Dark2Color = new BBOfficeThemeColor(255,255,255);
        public BBOfficeThemeColor Light1Color = new BBOfficeThemeColor(255,255,255);
        public BBOfficeThemeColor Light2Color = new BBOfficeThemeColor(255,255,255);

        public BBOfficeThemeColor Accent1Color = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor Accent2Color = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor Accent3Color = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor Accent4Color = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor Accent5Color = new BBOfficeThemeColor(255, 255, 255);

        public BBOfficeThemeColor Accent6Color = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor HyperlinkColor = new BBOfficeThemeColor(255, 255, 255);
        public BBOfficeThemeColor FollowedHyperlinkColor = new BBOfficeThemeColor(255, 255, 255);

        public BBOfficeTheme()
        {
            _filename = null;
            _isUserTheme = false;
        }

        /// <summary>
        /// Returns the current color objects in a new list. This order puts Dark2 second and Light1
        /// third, unlike the numbering in GetZenviraColorAtIndex, so list positions and indexes do
        /// not match.
        /// </summary>
        public List<BBOfficeThemeColor> Colors()
        {
            return new List<BBOfficeThemeColor>{Dark1Color,
                                                Dark2Color,
                                                Light1Color,
                                                Light2Color,
                                                Accent1Color,
                                                Accent2Color,
                                                Accent3Color,
                                                Accent4Color,
                                                Accent5Color,
                                                Accent6Color,
                                                HyperlinkColor,
                                                FollowedHyperlinkColor};
        }

        public string name
        {
            get 
            { 
                return _name;
            }
        }

        public bool isUserTheme 
        { 
            get
            {
                return _isUserTheme;
            }
        }

        public string path
        {
            get
            {
                return _filename;
            }
        }

        /// <summary>
        /// Moves the navigator back to the root before each lookup, so the calls in Load work in
        /// any order on one shared navigator. A slot missing from the file, or one with neither
        /// srgbClr nor sysClr, becomes white.
        /// </summary>
        private BBOfficeThemeColor ColorFromLocalName(XPathNavigator nav,string ln)
        {
            System.Drawing.Color color = System.Drawing.Color.White;
            
            nav.MoveToRoot();
            nav.MoveToChild("clrScheme", _themeNamespace);

            if(nav.MoveToChild(ln,_themeNamespace))
            {
                if (nav.MoveToChild("srgbClr", _themeNamespace))
                {
                    string html = nav.GetAttribute("val", "");

                    // The val text gets a # prefix so ColorTranslator parses it as HTML hex;
                    // FF8000 gives red 255, green 128 and blue 0.
                    color = System.Drawing.ColorTranslator.FromHtml("#" + html);
                }
                else if (nav.MoveToChild("sysClr", _themeNamespace))
                {
                    // For a system color the resolved value in lastClr is used, not the system
                    // color's name.
                    string html = nav.GetAttribute("lastClr", "");

                    color = System.Drawing.ColorTranslator.FromHtml("#" + html);
                }
            }

            return new BBOfficeThemeColor(color);
        }

        /// <summary>
        /// Parses the file and fills every color slot from the clrScheme element. Any exception,
        /// whether from a missing file, bad XML or an unparsable color, makes it return false, and
        /// slots assigned before the failure keep their new values.
        /// </summary>
        public bool Load(string filename)
        {
            _filename = filename;

            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A DOCTYPE is skipped rather than rejected, and with no resolver no external DTD
                // or entity is fetched.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;

                XPathDocument doc;
                using (XmlReader reader = XmlReader.Create(filename, readerSettings))
                {
                    doc = new XPathDocument(reader);
                }
                XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToRoot();
                // If the root element is not clrScheme, the navigator stays at the root and the
                // name read below comes back empty.
                nav.MoveToChild("clrScheme", _themeNamespace);

                _name = nav.GetAttribute("name", "");

                // There's a weirdness here beween how PowerPoint "colors" map to
                // locations in the theme xml file and what we actually want to name
                // these colors.
                // In PowerPoint text, when you say Background 2, you are really saying
                // dk2. That's a holdover from how other apps deal with dark and light.
                // They try to make dark mean always <0.5 rgb and light mean always >0.5
                // rgb. But that doesn't work out in the real world. So PowerPoint lies
                // to you about what Background 2 means.
                // So we need to do the same. We are going to call the dk1 color Dark1
                // and the dk2 color Dark2, but they are going to be written back out to
                // Background 1 and Background 2.

                // but now we're doing this in a data driven way and not a code driven way
                // and all bets are off as to whether or not this works... 
                Dark1Color = this.ColorFromLocalName(nav, "dk1");
                Light1Color = this.ColorFromLocalName(nav, "lt1");
                Dark2Color = this.ColorFromLocalName(nav, "dk2");
                Light2Color = this.ColorFromLocalName(nav, "lt2");

                Accent1Color = this.ColorFromLocalName(nav, "accent1");
                Accent2Color = this.ColorFromLocalName(nav, "accent2");
                Accent3Color = this.ColorFromLocalName(nav, "accent3");
                Accent4Color = this.ColorFromLocalName(nav, "accent4");
                Accent5Color = this.ColorFromLocalName(nav, "accent5");
            
                            
                Accent6Color = this.ColorFromLocalName(nav, "accent6");
                HyperlinkColor = this.ColorFromLocalName(nav, "hlink");
                FollowedHyperlinkColor = this.ColorFromLocalName(nav, "folHlink");



            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes an element named after the slot that wraps an srgbClr element whose val is the
        /// hex text. Every slot is saved as explicit RGB, so a color loaded from sysClr is written
        /// back as its lastClr value.
        /// </summary>
        void WriteColor(XmlWriter writer,string name,BBOfficeThemeColor color)
        {
            writer.WriteStartElement("a", name, _themeNamespace);
            writer.WriteStartElement("a", "srgbClr", _themeNamespace);
            writer.WriteAttributeString("val", color.HTML);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public bool Save()
        {
            return false;
        }

        /// <summary>
        /// Builds the file at a temp path, then replaces any file of the same name in the custom
        /// theme folder. It returns true whenever it completes; IO and XML errors surface as
        /// exceptions.
        /// </summary>
        public bool SaveAs(string name)
        {

            // This is a little bit weird. In order to work with Word in the ways we want to work
            // with it; we need to be able to save to the location where Word expects themes.
            // That would be BBOfficeTheme.CustomThemePath() = name+".xml"
            // but the thing is that PowerPoint has to be rebooted for changes inside the 
            // saved file to be reflected. So we ahve to write a temp file just like the one we are
            // going to save and then copy it over top of the real output. Yuck.

            string outPath = BBOfficeTheme.CustomThemePath() + name + ".xml";
            string temp = System.IO.Path.GetTempFileName();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            XmlWriter writer = XmlWriter.Create(temp, settings);

            writer.WriteStartDocument();
            // The root carries the a prefix and the given name, which Load later reads back as the
            // theme's name.
            writer.WriteStartElement("a","clrScheme",_themeNamespace);
            writer.WriteAttributeString("name", name);

            // Slots are written in the same order in which Load reads them and the index methods
            // number them.
            WriteColor(writer, "dk1", Dark1Color);
            WriteColor(writer, "lt1", Light1Color);
            WriteColor(writer, "dk2", Dark2Color);
            WriteColor(writer, "lt2", Light2Color);
            WriteColor(writer, "accent1", Accent1Color);
            WriteColor(writer, "accent2", Accent2Color);
            WriteColor(writer, "accent3", Accent3Color);
            WriteColor(writer, "accent4", Accent4Color);
            WriteColor(writer, "accent5", Accent5Color);
            WriteColor(writer, "accent6", Accent6Color);
            WriteColor(writer, "hlink", HyperlinkColor);
            WriteColor(writer, "folHlink", FollowedHyperlinkColor);
            

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();

            // The old file is deleted first because File.Copy without the overwrite flag throws
            // when the target exists.
            if(System.IO.File.Exists(outPath))
                System.IO.File.Delete(outPath);

            System.IO.File.Copy(temp, outPath);
            System.IO.File.Delete(temp);

            return true;
        }

        /// <summary>
        /// Returns true whether or not a file with that name existed.
        /// </summary>
        public bool Delete(string name)
        {
            string outPath = BBOfficeTheme.CustomThemePath() + name + ".xml";

            if (System.IO.File.Exists(outPath))
                System.IO.File.Delete(outPath);

            return true;
        }

        /// <summary>
        /// Creates the folder on first use. The result ends in a backslash, so callers append name
        /// plus .xml directly.
        /// </summary>
        public static string CustomThemePath()
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Templates\\Document Themes\\Theme Colors\\";

            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// Tries the Themes 12 folder, then Themes 14, and returns null when neither exists; unlike
        /// CustomThemePath it creates nothing.
        /// </summary>
        public static string BuiltInThemePath()
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Microsoft Office\\Document Themes 12\\Theme Colors\\";

            if (!System.IO.Directory.Exists(path))
            {
                path = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Microsoft Office\\Document Themes 14\\Theme Colors\\";
                if (!System.IO.Directory.Exists(path))
                    path = null;
            }

            return path;
        }

        public static List<BBOfficeTheme> BuiltInThemes()
        {
            List<BBOfficeTheme> themes = new List<BBOfficeTheme>();
            
            string themePath = BBOfficeTheme.BuiltInThemePath();
            if (themePath != null)
            {                
                // Subfolders are searched too, and files that fail to load are left out instead of
                // stopping the scan.
                string[] files = System.IO.Directory.GetFiles(BBOfficeTheme.BuiltInThemePath(), "*.xml", System.IO.SearchOption.AllDirectories);
                foreach (string f in files)
                {
                    BBOfficeTheme t = BBOfficeTheme.ThemeFromFilename(f, false);
                    if (t != null)
                        themes.Add(t);
                }
            }

            return themes;
        }

        public static List<BBOfficeTheme> CustomThemes()
        {
            List<BBOfficeTheme> themes = new List<BBOfficeTheme>();
            // No null check is needed here because CustomThemePath returns a path and creates the
            // folder when it is missing.
            string[] files = System.IO.Directory.GetFiles(BBOfficeTheme.CustomThemePath(), "*.xml", System.IO.SearchOption.AllDirectories);
            foreach (string f in files)
            {
                BBOfficeTheme t = BBOfficeTheme.ThemeFromFilename(f,true);
                if (t != null)
                    themes.Add(t);
            }

            return themes;
        }

        /// <summary>
        /// Returns null when Load fails; the user flag is set only after a successful load.
        /// </summary>
        static BBOfficeTheme ThemeFromFilename(string filename,bool isUser)
        {
            BBOfficeTheme theme = new BBOfficeTheme();

            if (!theme.Load(filename))
                return null;

            theme._isUserTheme = isUser;
            return theme;
        }




    }




}
