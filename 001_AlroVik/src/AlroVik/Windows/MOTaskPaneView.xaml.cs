/*
 * Builds the PowerPoint task pane where a user picks spot colours for the selected objects,
 * switches between coated and uncoated palettes, chooses a printer and colour profile, inserts
 * converted EPS files, and sets language or the enable state. Two combo-box handlers report picks
 * and hovers to UserChoseColor, which applies the colour to the selection. updateColorInfo is
 * called from outside to show the selection's present colours. The media box, the printer setter
 * and printerBox_SelectionChanged each run the same profile lookup over Globals.ThisAddIn.Profiles
 * and swap which profile controls are visible. State is shared through Globals.ThisAddIn,
 * AppSettings and the per-presentation Palettes instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using AlraLio;
using Microsoft.Office.Interop.PowerPoint;
using Properties = GalsaLio.Properties;
using PrivoTec;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using AlroVik.Windows;

namespace AlroVik.Windows
{
    /// <summary>
    // Interaction logic for MOTaskPaneView.xaml
    /// </summary>
    public partial class MOTaskPaneView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public System.Windows.Controls.ToolTip tooltip = new System.Windows.Controls.ToolTip();

        #region Properties

        /// <summary>
        /// The presentation is the key for every Palettes.SharedInstance call and is handed to the
        /// colour handlers, the EPS converter and the dialogs; the window is only stored.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Presentation pptPresentation;
        private Microsoft.Office.Interop.PowerPoint.DocumentWindow pptWindow;

        /// <summary>
        /// Fallback colours for UserChoseColor when it receives a null colour without the no-colour
        /// flag; they are also the starting OriginalColor given to the handlers in the constructor.
        /// </summary>
        private PrivoTecSpotColor originalFillColor { get; set; }
        private PrivoTecSpotColor originalStrokeColor { get; set; }

        /// <summary>
        /// Last colour applied or detected for fill and for outline; both UserChoseColor and
        /// updateColorInfo overwrite them.
        /// </summary>
        private PrivoTecSpotColor _currentFillColor;
        private PrivoTecSpotColor _currentStrokeColor;

        /// <summary>
        /// One handler per combo box turns its selection and hover events into colour callbacks;
        /// updateColorInfo pushes the selection's current colour into their OriginalColor.
        /// </summary>
        private BBColorComboxBoxHandler fillHandler;
        private BBColorComboxBoxHandler strokeHandler;

        #endregion
        #region Construction

        /// <summary>
        /// Order matters here: controls exist only after InitializeComponent, and the presentation
        /// must be stored before the handlers and Palettes lookups use it. The media box is also
        /// synced before the SelectionChanged handler below is attached, so that initial sync does
        /// not run it.
        /// </summary>
        public MOTaskPaneView(Presentation pres, DocumentWindow win)
        {
            PrivoTec.PrivoTecBase.Log("MOTaskPaneView: " + pres.Name);
            InitializeComponent();

            // set tooltips
            createTheme.ToolTip = Properties.Resources.Manage_your_own_ZENVIRA_Color_Themes;
            addEPSBUtton.ToolTip = Properties.Resources.InsertEPS_elements_containing_ZENVIRA_Colors;
            editColor.ToolTip = Properties.Resources.Manage_your_own_palette_color;
            fillComboBox.ToolTip = Properties.Resources.Select_fill_color;
            strokeComboBox.ToolTip = Properties.Resources.Select_stroke_color;
            mediaBox.ToolTip = Properties.Resources.Select_paper_quality_type;
            tabColor.ToolTip = Properties.Resources.Change_Color_settings;
            tabOutput.ToolTip = Properties.Resources.Change_printer_settings;
            tabConfig.ToolTip = Properties.Resources.Change_AlroVik_settings;
            printerBox.ToolTip = Properties.Resources.Select_active_printer;
            profileBox.ToolTip = Properties.Resources.Select_printer_profile;
            bbEnabledCheckBox.ToolTip = Properties.Resources.Enable_or_disable_all_AlroVik_functions;
            btnUpgrade.ToolTip = Properties.Resources.Upgrade_your_current_license;
            btnDocumentation.ToolTip = Properties.Resources.Display_AlroVik_Documentation;
            languageBox.ToolTip = Properties.Resources.Select_Language_Preference;

            // The GDI+ icon resource is re-encoded as PNG in memory so WPF can load it. The
            // BitmapImage reads a separate stream over a copy of the bytes, which is not disposed
            // here, so it does not depend on memBmpIcc being disposed at the end of the block. One
            // image serves both warning icons.
            using (System.Drawing.Bitmap bmImage = new System.Drawing.Bitmap(Properties.Resources.exclamation))
            using (MemoryStream memBmpIcc = new MemoryStream())
            {
                bmImage.Save(memBmpIcc, System.Drawing.Imaging.ImageFormat.Png);
                BitmapImage biImg = new BitmapImage();
                biImg.BeginInit();
                biImg.StreamSource = new MemoryStream(memBmpIcc.ToArray());
                biImg.EndInit();

                imgICC.Source = biImg;
                imgLang.Source = biImg;
            }
            // Assigning a tooltip gives these elements ToolTipOpening events, which
            // labelToolTipOpens marks as handled so no tooltip is displayed for them.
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

            lblLicense.ToolTipOpening += labelToolTipOpens;
            lblVersionString.ToolTipOpening += labelToolTipOpens;
            label2.ToolTipOpening += labelToolTipOpens;
            label3.ToolTipOpening += labelToolTipOpens;
            label4.ToolTipOpening += labelToolTipOpens;
            tbFill.ToolTipOpening += labelToolTipOpens;
            tbStroke.ToolTipOpening += labelToolTipOpens;
            groupBox1.ToolTipOpening += labelToolTipOpens;
            label5.ToolTipOpening += labelToolTipOpens;
            tbLang.ToolTipOpening += labelToolTipOpens;
            imgICC.ToolTipOpening += labelToolTipOpens;
            imgLang.ToolTipOpening += labelToolTipOpens;

            lblVersionString.Content = string.Format(Properties.Resources.VersionString, typeof(MOTaskPaneView).Assembly.GetName().Version);

            this.pptWindow = win;
            this.pptPresentation = pres;

            // Fill and stroke are wired identically apart from isFill. Both a committed selection
            // and a hover call UserChoseColor, so hovering over an entry already recolours the
            // selection, and a null colour from either event is treated as no colour.
            this.fillHandler = new BBColorComboxBoxHandler(fillComboBox, originalFillColor, this.pptPresentation);
            fillHandler.colorSelectionChanged += (object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color) => { this.UserChoseColor(color, true, color == null); };
            fillHandler.colorHoverChanged += (object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color) => { this.UserChoseColor(color, true, color == null); };
            this.strokeHandler = new BBColorComboxBoxHandler(strokeComboBox, originalStrokeColor, this.pptPresentation);
            strokeHandler.colorSelectionChanged += (object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color) => { this.UserChoseColor(color, false, color == null); };
            strokeHandler.colorHoverChanged += (object sender, System.Windows.Controls.ComboBox comboxBox, PrivoTecSpotColor color) => { this.UserChoseColor(color, false, color == null); };

            // DataContext = this lets bindings read Printers, SelectedPrinter, ColorSpaces and
            // SelectedColorSpace from this control.
            this.DataContext = this;
            // The XAML Checked/Unchecked handlers already react to this assignment. The lambdas
            // below are attached afterwards, so the initial value is not written back to
            // PrivoTecPrintingEnabled.
            this.bbEnabledCheckBox.IsChecked = Globals.ThisAddIn.PrivoTecPrintingEnabled;
            this.bbEnabledCheckBox.Unchecked += (object sender, RoutedEventArgs e)          => { Globals.ThisAddIn.PrivoTecPrintingEnabled = false; };
            this.bbEnabledCheckBox.Checked += (object sender, RoutedEventArgs e)            => { Globals.ThisAddIn.PrivoTecPrintingEnabled = true; };

            // Picks the media entry matching the active palette: coated is index 0 and uncoated is
            // 1. If neither matches, the box keeps whatever index it already had.
            if (Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette == Palettes.SharedInstance(this.pptPresentation).CoatedSpotColorPalette)
            {
                this.mediaBox.SelectedIndex = 0;
            }
            else if (Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette == Palettes.SharedInstance(this.pptPresentation).UncoatedSpotColorPalette)
            {
                this.mediaBox.SelectedIndex = 1;
            }
            // The delegate registered here re-syncs the media box from the current palette, using
            // -1 when the palette is neither coated nor uncoated, and then clears the recent
            // colours. Because the SelectionChanged handler is attached just below, index changes
            // made by this delegate later do run mediaBox_SelectionChanged.
            Palettes.SharedInstance(this.pptPresentation).AddDelegate(() => {
                if (Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette == Palettes.SharedInstance(this.pptPresentation).CoatedSpotColorPalette)
                {
                    this.mediaBox.SelectedIndex = 0;
                }
                else if (Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette == Palettes.SharedInstance(this.pptPresentation).UncoatedSpotColorPalette)
                {
                    this.mediaBox.SelectedIndex = 1;
                }
                else
                {
                    this.mediaBox.SelectedIndex = -1;
                }

                Palettes.SharedInstance(this.pptPresentation).ClearRecentColors();

            });
            this.mediaBox.SelectionChanged += this.mediaBox_SelectionChanged;
            this.languageBox.SelectionChanged += this.languageBox_SelectionChanged;
            // Posted to the main thread rather than raised now, so bound controls re-read
            // SelectedColorSpace after the constructor has returned.
            RunLoop.PerformFunctionAsynchronouslyOnMainThread( () => { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedColorSpace")); } );
        }

        /// <summary>
        /// Marking the opening as handled cancels the tooltip for each element subscribed in the
        /// constructor.
        /// </summary>
        void labelToolTipOpens(object sender, RoutedEventArgs e) {
            e.Handled = true;
        }
        

        /// <summary>
        /// Records a fill colour (isFill true) or an outline colour and applies it to the selected
        /// objects. A non-null colour becomes the current colour, and a null colour falls back to
        /// the original colour. isNoColor then overrides either result to null. The constructor's
        /// handlers pass isNoColor = color == null, so from them a null pick always means no
        /// colour; the original-colour fallback is reached only when a caller passes null with
        /// isNoColor false.
        /// </summary>
        public void UserChoseColor(PrivoTecSpotColor color, bool isFill, bool isNoColor=false)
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

            // Sends null whenever isNoColor is set; otherwise it sends the field just updated for
            // the chosen side.
            PowerPointSelectionChangedHandler.SetSelectedObjectsColor(isNoColor ? null : (isFill ? _currentFillColor : _currentStrokeColor), isFill);
        }



        #endregion

        #region Action Delegates
        /// <summary>
        /// Called with the current selection's colour state. The labels switch between text and
        /// shape wording, then each colour name is looked up in the active palette, and a name that
        /// is not found yields null. While a combo box's dropdown is open, its OriginalColor and
        /// enabled state are left alone, so a selection update during hovering does not disturb the
        /// list. A null lookup never overwrites OriginalColor, and with no current palette only the
        /// labels change.
        /// </summary>
        public void updateColorInfo(bool fillEnabled, string fillName, int fillBGR, bool outlineEnabled, string outlineName, int outlineBGR, bool isTextSelection)
        {
            if (isTextSelection)
            {
                this.tbFill.Text = Properties.Resources.Text_Fill;
                this.tbStroke.Text = Properties.Resources.Text_Outline;
            }
            else
            {
                this.tbFill.Text = Properties.Resources.Shape_Fill;
                this.tbStroke.Text = Properties.Resources.Shape_Outline;
            }
            
            if (Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette != null)
            {
                this._currentFillColor = Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette.FindSpotColorByNumber(fillName);
                if (!this.fillComboBox.IsDropDownOpen)
                {
                    if (this._currentFillColor != null)
                        this.fillHandler.OriginalColor = this._currentFillColor;
                    this.fillComboBox.IsEnabled = fillEnabled;
                }
                _currentStrokeColor = Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette.FindSpotColorByNumber(outlineName);
                if (!this.strokeComboBox.IsDropDownOpen)
                {
                    if (this._currentStrokeColor != null)
                        this.strokeHandler.OriginalColor = this._currentStrokeColor;
                    strokeComboBox.IsEnabled = outlineEnabled;
                }
            }
        }

        #endregion
        #region Color Combo Box Delegates

        /// <summary>
        /// Runs when the user changes the paper type or when the palette delegate sets the index.
        /// </summary>
        private void mediaBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem itemSelected = (sender as System.Windows.Controls.ComboBox).SelectedItem as ComboBoxItem;
            if (itemSelected != null)
            {
                // Saves the item's text, not its index, under LastPaper.
                AppSettings.Set("LastPaper", itemSelected.Content.ToString());
            }

            // Index 0 selects the coated palette and 1 the uncoated one. With no selection (-1) the
            // current palette stays.
            if (mediaBox.SelectedIndex == 0)
            {
                Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette = Palettes.SharedInstance(this.pptPresentation).CoatedSpotColorPalette;
            }
            else if (mediaBox.SelectedIndex == 1)
            {
                Palettes.SharedInstance(this.pptPresentation).CurrentSpotColorPalette = Palettes.SharedInstance(this.pptPresentation).UncoatedSpotColorPalette;
            }

            // The profile check runs only once a printer driver has been recorded. paperType is
            // Quality for index 0 and Economy for every other index, including -1. A match needs a
            // profile whose driverName is contained in the active driver name and whose
            // profilename contains paperType. A match shows the built-in profile notice and
            // unchecks cbSpecifyProfile; otherwise the manual profile box shows and the checkbox
            // is checked. Example: driver "P100 Series" with a profile of driverName "P100" and
            // profilename "P100 Quality" matches only while index 0 is selected.
            if(Globals.ThisAddIn.activePrinterDriver != "") {

                string paperType = (mediaBox.SelectedIndex == 0 ? "Quality" : "Economy");
                bool hasProfile = false;

                foreach(ThisAddIn.Profile p in Globals.ThisAddIn.Profiles) {
                                    
                    if(Globals.ThisAddIn.activePrinterDriver.Contains(p.driverName) && p.profilename.Contains(paperType)) {
                        hasProfile = true;
                    }
                }

                if(!hasProfile) {
                    this.profileBox.Visibility = Visibility.Visible;
                    this.label4.Visibility = Visibility.Visible;
                    cbSpecifyProfile.Visibility = Visibility.Hidden;
                    imgICC.Visibility = Visibility.Hidden;
                    tbICC.Visibility = Visibility.Hidden;
                    cbSpecifyProfile.IsChecked = true;
                } else {
                    cbSpecifyProfile.IsChecked = false;
                    cbSpecifyProfile.Visibility = Visibility.Visible;
                    imgICC.Visibility = Visibility.Visible;
                    tbICC.Visibility = Visibility.Visible;
                    this.profileBox.Visibility = Visibility.Hidden;
                    this.label4.Visibility = Visibility.Hidden;
                }
            }
        }

        private void languageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes 1 to 5 select de, fr, it, es and nl; index 0 and any other value, including
            // -1, fall back to en. The new language needs a PowerPoint restart, so the pane only
            // shows a notice.
            string language = "en";
            if(languageBox.SelectedIndex == 1) {
                language = "de";
            }
            else if(languageBox.SelectedIndex == 2)
            {
                language = "fr";
            }
            else if(languageBox.SelectedIndex==3)
            {
                language = "it";
            }
            else if(languageBox.SelectedIndex == 4)
            {
                language = "es";
            }
            else if(languageBox.SelectedIndex == 5)
            {
                language = "nl";
            }
            Globals.ThisAddIn.SwitchLanguage(language);
            tbLang.Text = Properties.Resources.Requires_Relaunch_PowerPoint;
        }
        
        #endregion
        #region Printer/Color Space Delegates

        /// <summary>
        /// Fetches a fresh list from PrivoTecPrinter on every read.
        /// </summary>
        public IList<PrivoTecPrinter> Printers
        {
            get
            {
                return PrivoTecPrinter.GetPrinters();
            }
        }

        public PrivoTecPrinter SelectedPrinter
        {
            get
            {
                // Reads the printer from the application's active presentation, not from
                // pptPresentation. An empty or unknown name falls back to the system default
                // printer, so the result is null only if both lookups fail.
                string printerName = Globals.ThisAddIn.Application.ActivePresentation.PrintOptions.ActivePrinter;
                PrivoTecPrinter ret = null;
                if (printerName != null && printerName.Length > 0)
                    ret = PrivoTecPrinter.GetPrinterWithName(printerName);
                if (ret == null)
                    ret = PrivoTecPrinter.GetDefaultPrinter();

                return ret;
            }

            set
            {
                PrivoTecPrinter selectedPrinter = value;

                // Nothing happens for null or for the printer that is already active, so
                // reselecting the same printer keeps the stored driver name and the profile
                // controls as they are.
                if (selectedPrinter != null)
                {
                    string oldPrinter = Globals.ThisAddIn.Application.ActivePresentation.PrintOptions.ActivePrinter;
                    string newPrinter = selectedPrinter.Name;

                    if (oldPrinter != newPrinter) {
                        Globals.ThisAddIn.Application.ActivePresentation.PrintOptions.ActivePrinter = selectedPrinter.Name;
                        Globals.ThisAddIn.activePrinterDriver = selectedPrinter.DriverName;

                        // The stored driver name drops this eight-character leading word before
                        // the profile lookup compares it with each profile's driverName.
                        if (Globals.ThisAddIn.activePrinterDriver.StartsWith("Kyocera "))
                        {
                            Globals.ThisAddIn.activePrinterDriver = Globals.ThisAddIn.activePrinterDriver.Remove(0, 8);
                        }

                        // Same Quality/Economy profile check as in mediaBox_SelectionChanged, with
                        // an extra UpdateLayout on the checkbox before the built-in profile
                        // controls are shown.
                        string paperType = (mediaBox.SelectedIndex == 0 ? "Quality" : "Economy");
                        bool hasProfile = false;

                        foreach (ThisAddIn.Profile p in Globals.ThisAddIn.Profiles)
                        {
                            if (Globals.ThisAddIn.activePrinterDriver.Contains(p.driverName) && p.profilename.Contains(paperType))
                            {
                                hasProfile = true;
                            }
                        }

                        if (!hasProfile)
                        {
                            this.profileBox.Visibility = Visibility.Visible;
                            this.label4.Visibility = Visibility.Visible;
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
                            this.profileBox.Visibility = Visibility.Hidden;
                            this.label4.Visibility = Visibility.Hidden;
                        }

                        ColorSpaceItemWrapper itemWrapper = (ColorSpaceItemWrapper)(profileBox.SelectedItem);
                        // SelectedPrinter is read again here, after ActivePrinter was set above,
                        // so the colour space goes to the newly chosen printer and not the
                        // previous one. With no profile selected, the printer keeps its own.
                        if (itemWrapper != null)
                            this.SelectedPrinter.CurrentColorSpace = itemWrapper.ColorSpace;
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the profile list in a fixed layout: the printer's own spaces, a separator only if
        /// there were any, every known colour space, then separator, file chooser, separator and
        /// spool-folder chooser. Example: two printer spaces and three known spaces give 2 + 1 + 3
        /// + 4 = 10 items. With no printer the list is empty.
        /// </summary>
        public List<ColorSpaceItemWrapper> ColorSpaces
        {
            get
            {
                List<ColorSpaceItemWrapper> rv = new List<ColorSpaceItemWrapper>();
                if (this.SelectedPrinter == null)
                    return rv;
                List<PrivoTecColorSpace> printerSpaces = this.SelectedPrinter.GetColorSpaces();

                foreach (PrivoTecColorSpace printerSpace in printerSpaces)
                {
                    rv.Add(new ColorSpaceItemWrapper(printerSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace));
                }

                if (printerSpaces.Count > 0)
                    rv.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));

                List<PrivoTecColorSpace> allSpaces = PrivoTecColorSpace.AllColorSpaces();

                foreach (PrivoTecColorSpace profileSpace in allSpaces)
                {
                    rv.Add(new ColorSpaceItemWrapper(profileSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace));
                }

                rv.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));
                rv.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooser));
                rv.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator));
                rv.Add(new ColorSpaceItemWrapper(null, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooserSpool));

                return rv;
            }
        }

        public ColorSpaceItemWrapper SelectedColorSpace
        {
            get
            {
                // Wraps the printer's current colour space in a new wrapper on every read.
                ColorSpaceItemWrapper ret = new ColorSpaceItemWrapper(this.SelectedPrinter.CurrentColorSpace, ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace);
                return ret;
            }
            set
            {
                // updatingColorSpaces is raised while ItemsSource is replaced, so any selection
                // pushed back during that reset is ignored instead of reopening a dialog. Plain
                // colour entries go straight to the printer, separators do nothing, and the two
                // chooser entries open a file dialog.
                if (!updatingColorSpaces)
                {
                    if (value.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeColorSpace)
                    {
                        this.SelectedPrinter.CurrentColorSpace = value.ColorSpace;
                    }
                    else if (value.Type != ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeSeparator)
                    {
                        if (value.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooser)
                        {
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.Title = Properties.Resources.Choose_a_Color_Profile;
                            openFileDialog.Filter = "Color Profiles (*.icm)|*.icm|Color Profiles (*.icc)|*.icc";
                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                            {

                                // A chosen file becomes the printer's colour space, and the list
                                // is rebuilt from ColorSpaces under the guard.
                                PrivoTecColorSpace cs = new PrivoTecColorSpace(openFileDialog.FileName);
                                this.SelectedPrinter.CurrentColorSpace = cs;
                                updatingColorSpaces = true;
                                profileBox.ItemsSource = ColorSpaces;
                                updatingColorSpaces = false;
                            }

                            // Raised whether or not a file was chosen, so the box re-reads the
                            // getter and moves off the chooser entry to the real current space. It
                            // is posted so that it runs after this setter returns.
                            RunLoop.PerformFunctionAsynchronouslyOnMainThread( () => { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedColorSpace")); } );
                            return;
                        }

                        if (value.Type == ColorSpaceItemWrapper.ColorSpaceItemWrapperType.kTypeChooserSpool)
                        {
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            // This chooser starts in the Windows spool folder, e.g.
                            // C:\Windows\system32\spool. The other chooser keeps the dialog's
                            // default folder.
                            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\system32\spool";
                            openFileDialog.Title = Properties.Resources.Choose_a_Color_Profile;
                            openFileDialog.Filter = Properties.Resources.Color_Profiles + " (*.icm)|*.icm|" + Properties.Resources.Color_Profiles + " (*.icc)|*.icc";
                            if (openFileDialog.ShowDialog() == DialogResult.OK)
                            {

                                PrivoTecColorSpace cs = new PrivoTecColorSpace(openFileDialog.FileName);
                                this.SelectedPrinter.CurrentColorSpace = cs;
                                updatingColorSpaces = true;
                                profileBox.ItemsSource = ColorSpaces;
                                updatingColorSpaces = false;
                            }

                            // As with the other chooser, this runs even after a cancelled dialog.
                            RunLoop.PerformFunctionAsynchronouslyOnMainThread( () => { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedColorSpace")); } );

                        }
                    }
                }
            }
        }

        #endregion

        #region Miscellaneous Actions
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reentrancy guard for the SelectedColorSpace setter, toggled here only around ItemsSource
        /// replacement.
        /// </summary>
        public bool updatingColorSpaces = false;

        /// <summary>
        /// Copies with overwrite and retries every three seconds until File.Copy stops throwing.
        /// Every exception is swallowed and there is no attempt limit, so the calling thread blocks
        /// until the copy succeeds.
        /// </summary>
        private void copyFile(string src, string dst)
        {
            bool successful = false;
            while (!successful)
            {
                try
                {
                    File.Copy(src, dst, true);
                    successful = true;
                }
                catch (Exception)
                {
                    Thread.Sleep(3000);
                    continue;
                }
            }

        }



        /// <summary>
        /// Asks for an EPS file, then converts and inserts it on a worker thread while a progress
        /// window runs on the main thread.
        /// </summary>
        private void addEPSBUtton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = Properties.Resources.Insert_EPS;
            openFileDialog.Filter = "EPS (*.eps)|*.eps";
            
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sourcePath = openFileDialog.FileName;
                PrintProgressWindow progressWindow = new PrintProgressWindow();
                progressWindow.Title = Properties.Resources.EPS_Import;
                progressWindow.TextLabel.Content = Properties.Resources.Importing + " " + Path.GetFileName(sourcePath) + " ...";
                progressWindow.progressBar.IsIndeterminate = true;
                // The insert position is read on the UI thread before the worker starts: a quarter
                // of the window's width and height. For example, a 1200 by 800 window places the
                // picture at 300, 200.
                float left = Globals.ThisAddIn.Application.ActiveWindow.Width / 4;
                float top = Globals.ThisAddIn.Application.ActiveWindow.Height / 4;



                Thread thread = new Thread(() =>
                {
                    // ShowDialog is posted rather than called, so the modal window does not block
                    // the worker, which goes straight on to Modify.
                    RunLoop.PerformFunctionAsynchronouslyOnMainThread(() =>
                    {
                        progressWindow.ShowDialog();
                    });

                    // Modify runs on the worker thread; its output path and
                    // modifier.storedSourceFile are used afterwards on the main thread.
                    EPSModifier modifier = new EPSModifier(sourcePath, pptPresentation);
                    string outputEPSPath = modifier.Modify();
                    // A null path means the EPS could not be stored or converted. Either way the
                    // progress window is dismissed on the main thread.
                    if(outputEPSPath != null)
                    {
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(() =>
                        {
                            // Office objects are touched only inside main-thread callbacks. The
                            // picture is embedded rather than linked (LinkToFile false,
                            // SaveWithDocument true) at its natural size (-1, -1), and it is
                            // tagged under BBOriginalEPS with the stored source file path.
                            Slide active = (Slide)Globals.ThisAddIn.Application.ActiveWindow.View.Slide;
                            Shape shape = active.Shapes.AddPicture(outputEPSPath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, -1, -1);
                            shape.Tags.Add("BBOriginalEPS", modifier.storedSourceFile);
                            progressWindow.Dismiss();
                        });
                    }
                    else
                    {
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(() =>
                        {
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.Selected_EPS_does_not_embed_Zenvira_colors, "ZENVIRA® Office", System.Windows.Forms.MessageBoxButtons.OK, 
                                System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            progressWindow.Dismiss();
                        });
                    }

                });


                thread.Start();
            }
        }

         private void createTheme_Click(object sender, RoutedEventArgs e)
        {
            // Opens modally with this pane's presentation.
            BBThemeWindow themeWindow = new BBThemeWindow(pptPresentation);
            themeWindow.ShowDialog();

        }

        #endregion

        /// <summary>
        /// Every control is enabled again, but the colour boxes take their state from
        /// PowerPointSelectionChangedHandler, so they stay off when the current selection has no
        /// fill or outline.
        /// </summary>
        private void enablePO_Check(object sender, RoutedEventArgs e)
        {
            mediaBox.IsEnabled = true;
            fillComboBox.IsEnabled = PowerPointSelectionChangedHandler.fillEnabled;
            strokeComboBox.IsEnabled = PowerPointSelectionChangedHandler.outlineEnabled;
            addEPSBUtton.IsEnabled = true;
            createTheme.IsEnabled = true;
            printerBox.IsEnabled = true;
            profileBox.IsEnabled = true;
            editColor.IsEnabled = true;
        }

        /// <summary>
        /// Disables the same controls that enablePO_Check enables; languageBox, cbSpecifyProfile
        /// and the upgrade and documentation buttons remain usable.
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
        }

        /// <summary>
        /// Enforces a minimum pane width of 310 when floating and 300 when docked. For example,
        /// dragging a docked pane to 250 sends Esc and resets the width to 300, and a floating pane
        /// at 305 is reset to 310.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Globals.ThisAddIn.currentTaskPane.DockPosition == Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionFloating)
            {
                if (Globals.ThisAddIn.currentTaskPane.Width < 310)
                {
                    SendKeys.Send("{ESC}"); // this prevents the ColorPicker from freezing while task pane is resizing
                    Globals.ThisAddIn.currentTaskPane.Width = 310; // this width is big enough to prevent the current color of objects from being overwritten
                }
            }
            else
            {
                if (Globals.ThisAddIn.currentTaskPane.Width < 300)
                {
                    SendKeys.Send("{ESC}"); // this prevents the ColorPicker from freezing while task pane is resizing
                    Globals.ThisAddIn.currentTaskPane.Width = 300; // this width is big enough to prevent the current color of objects from being overwritten
                }
            }
         }

        private void editColor_Click(object sender, RoutedEventArgs e)
        {
           
            // Opens modally with this pane's presentation.
            BBEditCustomColor editCustomColorDialog = new BBEditCustomColor(this.pptPresentation);
            editCustomColorDialog.ShowDialog();
          
        }


        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {


        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.UpgradePOLicense();
        }

        private void printerBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same profile check as for the media box, but it uses the DriverName of the item just
            // added to the selection, without stripping or requiring activePrinterDriver. A
            // selection change with no added item does nothing, and paperType comes from
            // mediaBox's current index.
            PrivoTecPrinter printer = e.AddedItems.Count > 0 ? (PrivoTecPrinter)e.AddedItems[0] : null;
            if(printer != null) {

                string paperType = (mediaBox.SelectedIndex == 0 ? "Quality" : "Economy");
                bool hasProfile = false;

                                        
                foreach(ThisAddIn.Profile p in Globals.ThisAddIn.Profiles) {

                    if(printer.DriverName.Contains(p.driverName) && p.profilename.Contains(paperType)) {
                        hasProfile = true;
                                                
                    }
                }

                if(!hasProfile) {
                    this.profileBox.Visibility = Visibility.Visible;
                    this.label4.Visibility = Visibility.Visible;
                    cbSpecifyProfile.Visibility = Visibility.Hidden;
                    imgICC.Visibility = Visibility.Hidden;
                    tbICC.Visibility = Visibility.Hidden;
                    cbSpecifyProfile.IsChecked = true;
                } else {
                    cbSpecifyProfile.IsChecked = false;
                    cbSpecifyProfile.Visibility = Visibility.Visible;
                    imgICC.Visibility = Visibility.Visible;
                    tbICC.Visibility = Visibility.Visible;
                    this.profileBox.Visibility = Visibility.Hidden;
                    this.label4.Visibility = Visibility.Hidden;
                }
            }
        }

        private void cbSpecifyProfile_Unchecked(object sender, RoutedEventArgs e)
        {
            // useDefaultProfile is always the inverse of the checkbox and is saved on every
            // change, so unchecking means the default profile is used and the manual box is hidden
            // and disabled. IsChecked.Value throws on null, so the checkbox must stay two-state.
            Globals.ThisAddIn.useDefaultProfile = !cbSpecifyProfile.IsChecked.Value;
            AppSettings.Set("UseDefaultProfile", Globals.ThisAddIn.useDefaultProfile);
            profileBox.IsEnabled = false;
            this.profileBox.Visibility = Visibility.Hidden;
            this.label4.Visibility = Visibility.Hidden;
        }

        private void cbSpecifyProfile_Checked(object sender, RoutedEventArgs e)
        {
            // Checking means a profile is specified: the box is enabled and shown, and
            // useDefaultProfile is saved as false.
            Globals.ThisAddIn.useDefaultProfile = !cbSpecifyProfile.IsChecked.Value;
            AppSettings.Set("UseDefaultProfile", Globals.ThisAddIn.useDefaultProfile);
            profileBox.IsEnabled = true;
            this.profileBox.Visibility = Visibility.Visible;
            this.label4.Visibility = Visibility.Visible;
        }

        private void btnDocumentation_Click(object sender, RoutedEventArgs e)
        {
            // Opens the documentation PDF from the add-in's base directory through the shell's
            // file association.
            string pdfPath = Globals.ThisAddIn.baseDirectory + @"\AlroVik.pdf";
            System.Diagnostics.Process.Start(pdfPath);
            
        }

        
    }

}
