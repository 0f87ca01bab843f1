/*
 * A Word task pane that lets the user choose spot colors for the fill and outline of the current
 * selection, the paper type (which picks the coated or uncoated palette), the printer and its
 * color profile, the language, and the add-in's on/off switches. The constructor wires the
 * controls to two color combo box handlers and to the shared per-document Palettes instance.
 * Selection details come in through updateColorInfo, and color picks go out through UserChoseColor
 * to WordSelectionChangedHandler. Printer and paper changes read and write state on
 * Globals.ThisAddIn, and the profile-matching check is repeated in three handlers.
 */
using PrivoTec;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AlraLio;
using Image = System.Drawing.Image;
using Process = System.Diagnostics.Process;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Window = Microsoft.Office.Interop.Word.Window;

namespace AlroVik.Windows
{
    /// <summary>
    /// Interaktionslogik für MOTaskPaneView.xaml
    /// </summary>
    public partial class MOTaskPaneView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set some UI file properties on creation and
        /// attach ourselves to the changed events.
        /// </summary>
        public MOTaskPaneView(Document pres, Window win)
        {

            // InitializeComponent has to run first, because it creates every named control that
            // the following lines configure.
            InitializeComponent();
            createTheme.ToolTip = GalsaLio.Properties.Resources.Manage_your_own_ZENVIRA_Color_Themes;
            addEPSBUtton.ToolTip = GalsaLio.Properties.Resources.InsertEPS_elements_containing_ZENVIRA_Colors;
            editColor.ToolTip = GalsaLio.Properties.Resources.Manage_your_own_palette_color;
            fillComboBox.ToolTip = GalsaLio.Properties.Resources.Select_fill_color;
            strokeComboBox.ToolTip = GalsaLio.Properties.Resources.Select_stroke_color;
            mediaBox.ToolTip = GalsaLio.Properties.Resources.Select_paper_quality_type;
            tabColor.ToolTip = GalsaLio.Properties.Resources.Change_Color_settings;
            tabOutput.ToolTip = GalsaLio.Properties.Resources.Change_printer_settings;
            tabConfig.ToolTip = GalsaLio.Properties.Resources.Change_AlroVik_settings;
            printerBox.ToolTip = GalsaLio.Properties.Resources.Select_active_printer;
            profileBox.ToolTip = GalsaLio.Properties.Resources.Select_printer_profile;
            bbEnabledCheckBox.ToolTip = GalsaLio.Properties.Resources.Enable_or_disable_all_AlroVik_functions;
            btnUpgrade.ToolTip = GalsaLio.Properties.Resources.Upgrade_your_current_license;
            updateTextColor.ToolTip = GalsaLio.Properties.Resources.Update_text_colors_before_you_finally_print_your_document;
            tsEnabledCheckBox.ToolTip = GalsaLio.Properties.Resources.Auto_update_text_for_ZENVIRA_colors;
            btnDocumentation.ToolTip = GalsaLio.Properties.Resources.Display_AlroVik_Documentation;
            languageBox.ToolTip = GalsaLio.Properties.Resources.Select_Language_Preference;

            // The exclamation resource is a System.Drawing bitmap, so it is encoded as PNG into
            // memory and decoded again as a WPF BitmapImage. The BitmapImage reads from its own
            // copy of the bytes (ToArray), which is why disposing memoryStream in the finally
            // block does not affect it. Both warning icons share this one image.
            Image image = new Bitmap(GalsaLio.Properties.Resources.exclamation);
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                image.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
                bitmapImage.EndInit();
                imgICC.Source = bitmapImage;
                imgLang.Source = bitmapImage;

            }
            finally
            {
                if (memoryStream != null)
                    memoryStream.Dispose();
                // The source bitmap is disposed even if encoding throws, after the stream.
                image.Dispose();
            }
            // WPF raises ToolTipOpening only for elements whose ToolTip is not null, so these get
            // an empty string. labelToolTipOpens then marks the event handled, and WPF shows no
            // tooltip for them.
            lblLicense.ToolTip = "";
            lblVersionString.ToolTip = "";
            label2.ToolTip = "";
            label3.ToolTip = "";
            label4.ToolTip = "";
            tbFill.ToolTip = "";
            tbStroke.ToolTip = "";
            groupBox1.ToolTip = "";
            label5.ToolTip = "";
            tbLang.ToolTip = "";
            imgICC.ToolTip = "";
            imgLang.ToolTip = "";
            lblLicense.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            lblVersionString.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            label2.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            label3.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            label4.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            tbFill.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            tbStroke.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            groupBox1.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            label5.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            tbLang.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            imgICC.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            imgLang.ToolTipOpening += new ToolTipEventHandler(labelToolTipOpens);
            // The resource string is used as a format string, with the assembly version as its
            // only argument.
            lblVersionString.Content = string.Format(GalsaLio.Properties.Resources.VersionString, typeof(MOTaskPaneView).Assembly.GetName().Version);
            window = win;
            // document must be stored before the handlers below are created, since both handlers
            // and every Palettes lookup receive it.
            document = pres;

            // Selecting or hovering an entry applies the color to the Word selection straight
            // away, so hovering acts as a live preview. A null color is passed with isNoColor
            // true, so UserChoseColor clears the fill rather than falling back to
            // originalFillColor.
            fillHandler = new BBColorComboxBoxHandler(fillComboBox, originalFillColor, document);
            fillHandler.colorSelectionChanged +=
                delegate (System.Object sender, System.Windows.Controls.ComboBox comboxbox, PrivoTecSpotColor color)
                {
                    UserChoseColor(color, true, color == null);
                };
            fillHandler.colorHoverChanged +=
                delegate (System.Object sender, System.Windows.Controls.ComboBox comboxbox, PrivoTecSpotColor color)
                {
                    UserChoseColor(color, true, color == null);
                };
            // This mirrors the fill wiring but passes isFill false, so the outline is changed
            // instead.
            strokeHandler = new BBColorComboxBoxHandler(strokeComboBox, originalStrokeColor, document);
            strokeHandler.colorSelectionChanged +=
                delegate (System.Object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color)
                {
                    UserChoseColor(color, false, color == null);
                };
            strokeHandler.colorHoverChanged +=
                delegate (System.Object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color)
                {
                    UserChoseColor(color, false, color == null);
                };

            // Bindings in the XAML resolve against this control. That is why it implements
            // INotifyPropertyChanged and raises PropertyChanged for SelectedColorSpace.
            this.DataContext = this;

            // This is set before the anonymous handlers below are attached, so the initial sync
            // does not write back to PrivoTecPrintingEnabled. The XAML handlers enablePO_Check and
            // enablePO_Uncheck still run if the value changes.
            bbEnabledCheckBox.IsChecked = Globals.ThisAddIn.PrivoTecPrintingEnabled;
            // Only changes made after construction reach the add-in flag, because the initial
            // IsChecked assignment happens before these handlers exist.
            bbEnabledCheckBox.Unchecked +=
                delegate (System.Object sender, RoutedEventArgs e)
                {
                    Globals.ThisAddIn.PrivoTecPrintingEnabled = false;
                };
            bbEnabledCheckBox.Checked +=
                delegate (System.Object sender, RoutedEventArgs e)
                {
                    Globals.ThisAddIn.PrivoTecPrintingEnabled = true;
                };
            // Palettes are compared by reference. If the current palette is neither coated nor
            // uncoated, mediaBox keeps its XAML default. This runs before
            // mediaBox_SelectionChanged is attached, so the initial sync neither saves LastPaper
            // nor reassigns the palette.
            if (Palettes.SharedInstance(document).CurrentSpotColorPalette == Palettes.SharedInstance(document).CoatedSpotColorPalette)
            {
                mediaBox.SelectedIndex = 0;
            }
            else if (Palettes.SharedInstance(document).CurrentSpotColorPalette == Palettes.SharedInstance(document).UncoatedSpotColorPalette)
            {
                mediaBox.SelectedIndex = 1;
            }
            // This is registered on the shared Palettes instance and re-syncs mediaBox with the
            // current palette. Index -1 means that no paper entry is shown for a palette outside
            // the two known ones. Because the SelectionChanged handler is attached by the time
            // this runs, a changed index also runs mediaBox_SelectionChanged.
            Palettes.SharedInstance(document).AddDelegate(delegate () {
                if (Palettes.SharedInstance(document).CurrentSpotColorPalette == Palettes.SharedInstance(document).CoatedSpotColorPalette)
                {
                    mediaBox.SelectedIndex = 0;
                }
                else if (Palettes.SharedInstance(document).CurrentSpotColorPalette == Palettes.SharedInstance(document).UncoatedSpotColorPalette)
                {
                    mediaBox.SelectedIndex = 1;
                }
                else
                {
                    mediaBox.SelectedIndex = -1;
                }
                Palettes.SharedInstance(document).ClearRecentColors();
            });
            this.mediaBox.SelectionChanged += new SelectionChangedEventHandler(this.mediaBox_SelectionChanged);

            this.languageBox.SelectionChanged += new SelectionChangedEventHandler(this.languageBox_SelectionChanged);

            // The event is posted rather than raised directly, so it fires after construction
            // ends. The bound profile selection then re-reads the printer's current color space.
            RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("SelectedColorSpace"));
            });

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is the fallback used when UserChoseColor receives a null color with isNoColor
        /// false. The fill handler also receives it at construction.
        /// </summary>
        private PrivoTecSpotColor originalFillColor { get; set; }
        private PrivoTecSpotColor originalStrokeColor { get; set; }
        /// <summary>
        /// This holds the last fill chosen or read from the selection. Null means no color, or no
        /// palette match.
        /// </summary>
        private PrivoTecSpotColor _currentFillColor;
        private PrivoTecSpotColor _currentStrokeColor;
        private BBColorComboxBoxHandler fillHandler;
        private BBColorComboxBoxHandler strokeHandler;
        private Document document;
        private Window window;

        private void labelToolTipOpens(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Example: for a stroke pick of color X, isNoColor is false, so _currentStrokeColor
        /// becomes X and X is sent with isFill false. For a null color with isNoColor true, the
        /// field is first set to the original color and then overwritten with null, so null is
        /// sent.
        /// </summary>
        public void UserChoseColor(PrivoTecSpotColor color, Boolean isFill, Boolean isNoColor = false)
        {
            if (isFill)
            {
                if (color == null)
                    _currentFillColor = originalFillColor;
                else
                    _currentFillColor = color;

                if (isNoColor)
                    _currentFillColor = null;
            }
            else
            {
                if (color == null)
                    _currentStrokeColor = originalStrokeColor;
                else
                    _currentStrokeColor = color;

                if (isNoColor)
                    _currentStrokeColor = null;
            }
            // isNoColor is checked again here, so a cleared color is always sent as null whatever
            // the fields hold.
            WordSelectionChangedHandler.SetSelectedObjectsColor(isNoColor ? null : (isFill ? _currentFillColor : _currentStrokeColor), isFill);
        }

        /// <summary>
        /// Called with the properties of the current Word selection. The captions switch between
        /// text and shape wording. Names are looked up in the current palette, so a name the
        /// palette lacks gives a null current color. When there is no current palette, only the
        /// captions change.
        /// </summary>
        public void updateColorInfo(bool fillEnabled, string fillName, int fillBGR, bool outlineEnabled, string outlineName, int outlineBGR, bool isTextSelection)
        {
            if (isTextSelection)
            {
                tbFill.Text = GalsaLio.Properties.Resources.Text_Fill;
                tbStroke.Text = GalsaLio.Properties.Resources.Text_Outline;
            }
            else
            {
                tbFill.Text = GalsaLio.Properties.Resources.Shape_Fill;
                tbStroke.Text = GalsaLio.Properties.Resources.Shape_Outline;
            }

            if (Palettes.SharedInstance(document).CurrentSpotColorPalette != null)
            {
                _currentFillColor = Palettes.SharedInstance(document).CurrentSpotColorPalette.FindSpotColorByNumber(fillName);

                // While a dropdown is open, its handler's OriginalColor and enabled state stay
                // untouched, so the list the user is browsing is not disturbed. The current color
                // field is still updated.
                if (!fillComboBox.IsDropDownOpen)
                {
                    if (_currentFillColor != null)
                        fillHandler.OriginalColor = _currentFillColor;
                    fillComboBox.IsEnabled = fillEnabled;
                }

                _currentStrokeColor = Palettes.SharedInstance(document).CurrentSpotColorPalette.FindSpotColorByNumber(outlineName);
                if (!strokeComboBox.IsDropDownOpen)
                {
                    if (_currentStrokeColor != null)
                        strokeHandler.OriginalColor = _currentStrokeColor;
                    strokeComboBox.IsEnabled = outlineEnabled;
                }
            }
        }

        /// <summary>
        /// This saves the chosen entry's text as LastPaper and swaps the palette. When an active
        /// driver is known, it also decides whether a built-in profile matches the driver and paper
        /// type.
        /// </summary>
        private void mediaBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (sender as System.Windows.Controls.ComboBox).SelectedItem as ComboBoxItem;
            if (item != null)
                AppSettings.Set("LastPaper", item.Content.ToString());
            // Index 0 selects coated and 1 uncoated. With no selection (-1) the current palette stays.
            if (mediaBox.SelectedIndex == 0)
                Palettes.SharedInstance(document).CurrentSpotColorPalette = Palettes.SharedInstance(document).CoatedSpotColorPalette;
            else if (mediaBox.SelectedIndex == 1)
                Palettes.SharedInstance(document).CurrentSpotColorPalette = Palettes.SharedInstance(document).UncoatedSpotColorPalette;

            if (Globals.ThisAddIn.activePrinterDriver != "")
            {
                // Only index 0 maps to Quality. Index 1 and the unselected -1 both map to Economy.
                string selectedType = mediaBox.SelectedIndex == 0 ? "Quality" : "Economy";

                // A profile matches when its driverName is a substring of the active driver and
                // its profilename contains the type. For example, a driver "X 500 Series" matches
                // a profile with driverName "X 500" and profilename "X 500 Quality" for Quality.
                bool found = false;
                foreach(ThisAddIn.Profile profile in Globals.ThisAddIn.Profiles)
                    if (Globals.ThisAddIn.activePrinterDriver.Contains(profile.driverName) && profile.profilename.Contains(selectedType))
                        found = true;

                // With no match, the manual profile picker is shown and cbSpecifyProfile is
                // checked, which makes useDefaultProfile false through cbSpecifyProfile_Checked.
                // With a match, the checkbox is offered unchecked and the picker is hidden.
                if (!found)
                {
                    profileBox.Visibility = Visibility.Visible;
                    label4.Visibility = Visibility.Visible;
                    cbSpecifyProfile.Visibility = Visibility.Hidden;
                    imgICC.Visibility = Visibility.Hidden;
                    tbICC.Visibility = Visibility.Hidden;
                    cbSpecifyProfile.IsChecked = true;
                }
                else
                {
                    cbSpecifyProfile.IsChecked = false;
                    cbSpecifyProfile.Visibility = Visibility.Visible;
                    imgICC.Visibility = Visibility.Visible;
                    tbICC.Visibility = Visibility.Visible;
                    profileBox.Visibility = Visibility.Hidden;
                    label4.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Indexes 1 to 5 select de, fr, it, es and nl. Index 0, or any other index including -1,
        /// falls back to en.
        /// </summary>
        private void languageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedLanguage = "en";
            if (languageBox.SelectedIndex == 1)
            {
                selectedLanguage = "de";
            }
            else if (languageBox.SelectedIndex == 2)
            {
                selectedLanguage = "fr";
            }
            else if (languageBox.SelectedIndex == 3)
            {
                selectedLanguage = "it";
            }
            else if (languageBox.SelectedIndex == 4)
            {
                selectedLanguage = "es";
            }
            else if (languageBox.SelectedIndex == 5)
            {
                selectedLanguage = "nl";
            }
            Globals.ThisAddIn.SwitchLanguage(selectedLanguage);
            // Only the relaunch notice is updated here. The pane's other texts are not reloaded by
            // this handler.
            tbLang.Text = GalsaLio.Properties.Resources.Requires_Relaunch_Word;
        }
        /// <summary>
        /// Provides access to a list of the printers currently available.
        /// </summary>
        public IList<PrivoTecPrinter> Printers
        {
            // Each read enumerates the printers anew through GetPrinters.
            get
            {
                return PrivoTecPrinter.GetPrinters();
            }
        }

        /// <summary>
        /// Access the printer which is currently selected by Word, or set the Word selected
        /// printer.
        /// </summary>
        public PrivoTecPrinter SelectedPrinter
        {
            // The printer is resolved from Word's ActivePrinter name. When the name is null or
            // empty, or no printer matches it, the default printer is used, which may itself be
            // null.
            get
            {
                string name = Globals.ThisAddIn.Application.ActivePrinter;
                PrivoTecPrinter lookup = null;
                if (name != null && name.Length > 0)
                {
                    lookup = PrivoTecPrinter.GetPrinterWithName(name);
                }

                if (lookup == null)
                {
                    lookup = PrivoTecPrinter.GetDefaultPrinter();
                }

                return lookup;
            }
            // A null value is ignored. Assigning the printer Word already uses does nothing, so
            // re-selecting it does not repeat the profile check.
            set
            {
                PrivoTecPrinter printer = value;
                if (printer != null)
                {
                    string curName = Globals.ThisAddIn.Application.ActivePrinter;
                    string newName = printer.Name;
                    if (curName != newName)
                    {
                        Globals.ThisAddIn.Application.ActivePrinter = printer.Name;
                        Globals.ThisAddIn.activePrinterDriver = printer.DriverName;
                        // This strips the prefix tested above, which is 9 characters long, so the
                        // driver name can match the driverName entries in Profiles.
                        if (Globals.ThisAddIn.activePrinterDriver.StartsWith("Jalrovik "))
                            Globals.ThisAddIn.activePrinterDriver = Globals.ThisAddIn.activePrinterDriver.Remove(0, 9);
                        // This is the same profile match as in mediaBox_SelectionChanged, run
                        // against the driver name after the prefix is stripped.
                        string selectedType = mediaBox.SelectedIndex == 0 ? "Quality" : "Economy";
                        bool found = false;
                        foreach (ThisAddIn.Profile profile in Globals.ThisAddIn.Profiles)
                            if (Globals.ThisAddIn.activePrinterDriver.Contains(profile.driverName) && profile.profilename.Contains(selectedType))
                                found = true;

                        if (!found)
                        {
                            profileBox.Visibility = Visibility.Visible;
                            label4.Visibility = Visibility.Visible;
                            cbSpecifyProfile.Visibility = Visibility.Hidden;
                            imgICC.Visibility = Visibility.Hidden;
                            tbICC.Visibility = Visibility.Hidden;
                            cbSpecifyProfile.IsChecked = true;
                        }
                        else
                        {
                            cbSpecifyProfile.IsChecked = false;
                            cbSpecifyProfile.UpdateLayout();
                            imgICC.Visibility = Visibility.Visible;
                            tbICC.Visibility = Visibility.Visible;
                            cbSpecifyProfile.Visibility = Visibility.Visible;
                            profileBox.Visibility = Visibility.Hidden;
                            label4.Visibility = Visibility.Hidden;
                        }

                        // This carries the profile currently selected in profileBox, if any, over
                        // to the newly selected printer.
                        ColorSpaceItemWrapper itemWrapper = (ColorSpaceItemWrapper)profileBox.SelectedItem;
                        // SelectedPrinter here goes through the getter, which looks up Word's
                        // ActivePrinter again. It therefore resolves to the printer just assigned,
                        // if that name is found.
                        if (itemWrapper != null)
                            SelectedPrinter.CurrentColorSpace = itemWrapper.ColorSpace;
                    }
                }
            }
        }

        /// <summary>
        /// This is true only while profileBox.ItemsSource is being replaced. During that time the
        /// SelectedColorSpace setter ignores any writes the rebinding pushes, so it cannot act on
        /// them or open a file dialog again.
        /// </summary>
        public Boolean updatingColorSpaces = false;

        /// <summary>
        /// Provides access to the ColorSpaces which are known to the currently selected printer
        /// </summary>
        public List<ColorSpaceItemWrapper> ColorSpaces
        {
            // The list is built in this order: the printer's own color spaces, a separator only if
            // there were any, all system profiles, then separator, chooser, separator and spool
            // chooser. With 2 printer spaces and 3 profiles this gives 2+1+3+4 = 10 items, and
            // with no printer spaces 7 items. With no printer at all the list is empty.
            get
            {
                List<ColorSpaceItemWrapper> toReturn = new List<ColorSpaceItemWrapper>();
                if (SelectedPrinter == null)
                    return toReturn;

                List<PrivoTecColorSpace> printerColorSpaces = SelectedPrinter.GetColorSpaces();
                foreach (PrivoTecColorSpace printerSpace in printerColorSpaces)
                {
                    toReturn.Add(new ColorSpaceItemWrapper(printerSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace));
                }

                if (printerColorSpaces.Count > 0)
                {
                    toReturn.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));
                }
                {
                    List<PrivoTecColorSpace> profileSpaces = PrivoTecColorSpace.AllColorSpaces();
                    foreach (PrivoTecColorSpace profileSpace in profileSpaces)
                    {
                        toReturn.Add(new ColorSpaceItemWrapper(profileSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace));
                    }
                    toReturn.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));
                    toReturn.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooser));
                    toReturn.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));
                    toReturn.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooserSpool));

                    return toReturn;
                }
            }
        }

        /// <summary>
        /// Main purpose of this is to handle when the "[OS] Profiles" item is selected
        /// in a per-printer color space menu, but the internal convenience method is
        /// also used.
        /// </summary>
        public ColorSpaceItemWrapper SelectedColorSpace
        {
            get
            {
                // A new wrapper is built on every read from the printer's current color space.
                return new ColorSpaceItemWrapper(SelectedPrinter.CurrentColorSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace);
            }
            set
            {

                // Each item type triggers its own action. A color space is applied to the printer,
                // and a separator is ignored. The two chooser entries ask for an .icm or .icc
                // file, apply it, and rebuild the item list under the updatingColorSpaces guard.
                if (!updatingColorSpaces)
                {
                    ColorSpaceItemWrapper toActivate = value;
                    if (toActivate.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace)
                    {
                        SelectedPrinter.CurrentColorSpace = toActivate.ColorSpace;
                    }
                    else if (toActivate.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator)
                    {
                        // NOP
                    }
                    else if (toActivate.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooser)
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.Title = GalsaLio.Properties.Resources.Choose_a_Color_Profile;
                        dialog.Filter = "Color Profiles (*.icm)|*.icm|Color Profiles (*.icc)|*.icc";
                        if (dialog.ShowDialog() ==
                            System.Windows.Forms.DialogResult.OK)
                        {
                            PrivoTecColorSpace newSpace = new PrivoTecColorSpace(dialog.FileName);
                            SelectedPrinter.CurrentColorSpace = newSpace;

                            updatingColorSpaces = true;
                            profileBox.ItemsSource = ColorSpaces;
                            updatingColorSpaces = false;
                        }
                        // This is posted whether or not the dialog was confirmed. The combo box
                        // then re-reads SelectedColorSpace and leaves the chooser entry for the
                        // printer's actual color space.
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                            PropertyChangedEventHandler handler = this.PropertyChanged;
                            if (handler != null)
                                handler(this, new PropertyChangedEventArgs("SelectedColorSpace"));
                        });
                    }
                    else if (toActivate.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooserSpool)
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        // This chooser differs from the one above only in starting in the Windows
                        // spool folder and in using the localized profile label in its filter.
                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\system32\\spool";
                        dialog.Title = GalsaLio.Properties.Resources.Choose_a_Color_Profile;
                        dialog.Filter = GalsaLio.Properties.Resources.Color_Profiles + " (*.icm)|*.icm|" + GalsaLio.Properties.Resources.Color_Profiles + " (*.icc)|*.icc";
                        if (dialog.ShowDialog() ==
                            System.Windows.Forms.DialogResult.OK)
                        {
                            PrivoTecColorSpace newSpace = new PrivoTecColorSpace(dialog.FileName);
                            SelectedPrinter.CurrentColorSpace = newSpace;

                            updatingColorSpaces = true;
                            profileBox.ItemsSource = ColorSpaces;
                            updatingColorSpaces = false;
                        }
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                            PropertyChangedEventHandler handler = this.PropertyChanged;
                            if (handler != null)
                                handler(this, new PropertyChangedEventArgs("SelectedColorSpace"));
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The copy overwrites dst and is retried every three seconds after any exception. It
        /// blocks the calling thread until a copy succeeds.
        /// </summary>
        private void copyFile(string src, string dst)
        {
            bool finished = false;
            while (!finished)
            {
                try
                {
                    File.Copy(src, dst, true);
                    finished = true;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// The file dialog runs on the UI thread. The insertion position, a quarter of the active
        /// window's width and height, is also read there before the worker starts. The worker runs
        /// EPSModifier and marshals every UI and Word call back to the main thread.
        /// </summary>
        private void addEPSBUtton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = GalsaLio.Properties.Resources.Insert_EPS;
            dialog.Filter = "EPS (*.eps)|*.eps";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = dialog.FileName;
                PrintProgressWindow progressWindow = new PrintProgressWindow();
                progressWindow.Title = GalsaLio.Properties.Resources.EPS_Import;
                progressWindow.TextLabel.Content = GalsaLio.Properties.Resources.Importing + " " + Path.GetFileName(path) + " ...";
                progressWindow.progressBar.IsIndeterminate = true;
                var left = Globals.ThisAddIn.Application.ActiveWindow.Width / 4;
                var top = Globals.ThisAddIn.Application.ActiveWindow.Height / 4;
                Thread thread = new Thread(() => {
                    // The modal progress window is posted rather than shown directly, so the
                    // worker is not blocked by it and goes on to Modify at once.
                    RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                        progressWindow.ShowDialog();
                    });

                    EPSModifier modifier = new EPSModifier(path, document);

                    String output = modifier.Modify();

                    // A non-null output is a file path that gets inserted as an embedded, unlinked
                    // picture. A null output means the EPS has no matching colors, and the user is
                    // told so. Both branches dismiss the progress window.
                    if (output != null)
                    {
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                            // The picture goes into whichever Word window is active at insertion
                            // time, which need not be the document this pane was created for. The
                            // shape's name keeps the stored source file.
                            Window activeWindow = Globals.ThisAddIn.Application.ActiveWindow;
                            Shape newShape = activeWindow.Document.Shapes.AddPicture(output,
                                                    Microsoft.Office.Core.MsoTriState.msoFalse,
                                                    Microsoft.Office.Core.MsoTriState.msoTrue,
                                                    left, top);
                            newShape.Name = modifier.storedSourceFile;
                            progressWindow.Dismiss();
                        });
                    }
                    else
                    {
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate () {
                            MessageBox.Show(GalsaLio.Properties.Resources.Selected_EPS_does_not_embed_Zenvira_colors, "ZENVIRA® Office",
                            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                            System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            progressWindow.Dismiss();
                        });
                    }
                });
                thread.Start();
            }
        }

        private void createTheme_Click(object sender, RoutedEventArgs e)
        {
            BBThemeWindow dialog = new BBThemeWindow(document);
            dialog.ShowDialog();
        }

        private void enablePO_Check(object sender, RoutedEventArgs e)
        {
            mediaBox.IsEnabled = true;
            // Fill and outline are re-enabled from WordSelectionChangedHandler's flags rather than
            // set to true, so they match what the current selection supports.
            fillComboBox.IsEnabled = WordSelectionChangedHandler.fillEnabled;
            strokeComboBox.IsEnabled = WordSelectionChangedHandler.outlineEnabled;
            addEPSBUtton.IsEnabled = true;
            createTheme.IsEnabled = true;
            printerBox.IsEnabled = true;
            profileBox.IsEnabled = true;
            editColor.IsEnabled = true;
            updateTextColor.IsEnabled = true;
        }

        /// <summary>
        /// This disables the color, printer and profile controls. The language box, the text-search
        /// checkbox, cbSpecifyProfile and the upgrade and documentation buttons are left as they
        /// are.
        /// </summary>
        private void enablePO_Uncheck(object sender, RoutedEventArgs e)
        {
            mediaBox.IsEnabled = false;
            fillComboBox.IsEnabled = false;
            strokeComboBox.IsEnabled = false;
            addEPSBUtton.IsEnabled = false;
            createTheme.IsEnabled = false;
            printerBox.IsEnabled = false;
            profileBox.IsEnabled = false;
            editColor.IsEnabled = false;
            updateTextColor.IsEnabled = false;
        }

        private void enableTS_Check(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.TextSearchEnabled = true;
        }

        private void enableTS_Uncheck(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.TextSearchEnabled = false;
        }

        /// <summary>
        /// This acts on Word's active document, not on the document stored at construction.
        /// </summary>
        private void updateTextColors_Click(object sender, RoutedEventArgs e)
        {
            if (Globals.ThisAddIn.Application.ActiveDocument != null)
            {
                PresentationUpdater updater = new PresentationUpdater(Globals.ThisAddIn.Application.ActiveDocument);
                updater.UpdateText();
            }
        }

        private void editColor_Click(object sender, RoutedEventArgs e)
        {
            BBEditCustomColor editCustomColorDialog = new BBEditCustomColor(document);
            editCustomColorDialog.ShowDialog();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The flag is only cleared in UserControl_MouseUp once a too-narrow width is
            // corrected, so it stays set after resizes that end at 300 or wider.
            Globals.ThisAddIn.Resizing = true;
        }

        private void UserControl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Globals.ThisAddIn.Resizing)
            {
                // When a resize leaves the pane narrower than 300, an Escape keystroke is sent,
                // and then the width is forced back to 300.
                if (Globals.ThisAddIn.currentTaskPane.Width < 300)
                {
                    System.Windows.Forms.SendKeys.Send("{ESC}");
                    Globals.ThisAddIn.currentTaskPane.Width = 300;
                    Globals.ThisAddIn.Resizing = false;
                }
            }
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.UpgradePOLicense();
        }

        /// <summary>
        /// This runs the same profile match as the SelectedPrinter setter, but against the
        /// printer's raw DriverName, without the prefix removal done there.
        /// </summary>
        private void printerBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PrivoTecPrinter selectedPrinter = e.AddedItems.Count > 0 ? (PrivoTecPrinter)e.AddedItems[0] : null;
            if (selectedPrinter != null)
            {
                string selectedType = mediaBox.SelectedIndex == 0 ? "Quality" : "Economy";
                bool found = false;
                foreach (ThisAddIn.Profile profile in Globals.ThisAddIn.Profiles)
                    if (selectedPrinter.DriverName.Contains(profile.driverName) && profile.profilename.Contains(selectedType))
                        found = true;

                if (!found)
                {
                    profileBox.Visibility = Visibility.Visible;
                    label4.Visibility = Visibility.Visible;
                    cbSpecifyProfile.Visibility = Visibility.Hidden;
                    imgICC.Visibility = Visibility.Hidden;
                    tbICC.Visibility = Visibility.Hidden;
                    cbSpecifyProfile.IsChecked = true;
                }
                else
                {
                    cbSpecifyProfile.IsChecked = false;
                    cbSpecifyProfile.Visibility = Visibility.Visible;
                    imgICC.Visibility = Visibility.Visible;
                    tbICC.Visibility = Visibility.Visible;
                    profileBox.Visibility = Visibility.Hidden;
                    label4.Visibility = Visibility.Hidden;
                }
            }
        }

        private void cbSpecifyProfile_Unchecked(object sender, RoutedEventArgs e)
        {
            // useDefaultProfile is always the inverse of the checkbox and is saved as
            // UseDefaultProfile. Unchecking means the default profile is used, so the manual
            // picker is disabled and hidden.
            Globals.ThisAddIn.useDefaultProfile = !(cbSpecifyProfile.IsChecked.Value);
            AppSettings.Set("UseDefaultProfile", Globals.ThisAddIn.useDefaultProfile);
            profileBox.IsEnabled = false;
            profileBox.Visibility = Visibility.Hidden;
            label4.Visibility = Visibility.Hidden;
        }

        private void cbSpecifyProfile_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box saves useDefaultProfile as false and brings back the manual profile
            // picker and its label.
            Globals.ThisAddIn.useDefaultProfile = !(cbSpecifyProfile.IsChecked.Value);
            AppSettings.Set("UseDefaultProfile", Globals.ThisAddIn.useDefaultProfile);
            profileBox.IsEnabled = true;
            profileBox.Visibility = Visibility.Visible;
            label4.Visibility = Visibility.Visible;
        }

        private void btnDocumentation_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the PDF path to the shell, so it opens in the system's default
            // viewer for that file type.
            Process.Start(Globals.ThisAddIn.baseDirectory + "\\AlroVik.pdf");
        }
    }
}
