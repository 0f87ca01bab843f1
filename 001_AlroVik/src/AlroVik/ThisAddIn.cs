/*
 * Starts the add-in for either host. On Startup it reads the settings with fallbacks, collects the
 * shipped printer profiles, checks the licence, sends host printing through the printing hook and
 * starts the update check. The host's windows are joined only when licensed. Print exports the
 * active document to a temporary PDF, then converts and prints it on a worker thread, while a
 * modal progress window on the main thread shows progress and can cancel. Each task pane wraps an
 * MOTaskPaneView in an ElementHost, and Views recovers those views to refresh the licence label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using AlraLio;
using AlraLio.Printing;
using AlroVik.Utils.License;
using AlroVik.Windows;
using GalsaLio.Properties;
using Microsoft.Office.Tools;
using PrivoTec;
using ServiceToolLibrary.ActivationLogic;
using ServiceToolLibrary.Utils;
using TwilightPlugin;

namespace AlroVik
{
    /// <summary>
    /// The add-in's start, shared by PowerPoint and Word: checks the licence, reads the settings,
    /// and prints through the colour engine while it is enabled. The host's own part joins its
    /// windows, documents and export.
    /// </summary>
    public sealed partial class ThisAddIn : IUpdateSettingsProvider
    {
        /// <summary>
        /// A printer profile shipped in the Profiles folder as Profiles\driver name\profile.icc.
        /// </summary>
        public class Profile
        {
            /// <summary>
            /// Name of the folder that directly holds the profile file, matched by substring
            /// against activePrinterDriver in PrintDocument; a file placed directly in Profiles
            /// gets "Profiles" here.
            /// </summary>
            public string driverName;
            public string profilename;
        }

        public CustomTaskPane currentTaskPane;
        /// <summary>
        /// While this stays empty, no profile with a non-empty driver name matches, so the
        /// default-profile path shows its "could not find" message.
        /// </summary>
        public string activePrinterDriver = "";
        public bool useDefaultProfile = true;
        public List<Profile> Profiles = new List<Profile>();
        /// <summary>
        /// The folder of the add-in assembly, taken from its CodeBase URI as a local path; the
        /// Profiles folder is looked up beneath it.
        /// </summary>
        public string baseDirectory = Path.GetDirectoryName(new Uri(typeof(ThisAddIn).Assembly.CodeBase).LocalPath);
        public LicensePO License;

        private bool licensed;
        private bool enabled = true;
        private PrintingHook printingHook;
        private Twilight twilight;

        /// <summary>
        /// The settings tab's check box; without a licence it stays false.
        /// </summary>
        public bool PrivoTecPrintingEnabled
        {
            // Enabled alone is not enough: this stays false until GetLicense succeeds at startup
            // or in UpgradePOLicense.
            get { return licensed && enabled; }
            set
            {
                // The choice is stored even without a licence, so it takes effect once a licence
                // arrives.
                enabled = value;
                AppSettings.Set("Enabled", value);
            }
        }

        /// <summary>
        /// The Word part gives this a body; if the host's part gives none, the call at startup
        /// compiles away.
        /// </summary>
        partial void ReadHostSettings();

        private void InternalStartup()
        {
            // Runs from the constructor; the handlers fire only when the runtime calls OnStartup
            // and OnShutdown.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            RunLoop.Init();
            // Creates the settings folder so later AppSettings.Set calls have somewhere to write;
            // it does nothing if the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(AppSettings.SettingsFilePath));
            // The language applies to Resources only here, which is why SwitchLanguage waits for
            // the next start.
            Resources.Culture = new CultureInfo((string)ReadSetting("Language", "en"));
            enabled = (bool)ReadSetting("Enabled", true);
            useDefaultProfile = (bool)ReadSetting("UseDefaultProfile", true);
            ReadHostSettings();
            string profilesFolder = Path.Combine(baseDirectory, "Profiles");
            if (Directory.Exists(profilesFolder))
            {
                // Searches every subfolder; for example Profiles\DriverX\Quality.icc gives
                // driverName "DriverX" and profilename "Quality.icc".
                foreach (string file in Directory.GetFiles(profilesFolder, "*.ic?", SearchOption.AllDirectories))
                {
                    Profiles.Add(new Profile { driverName = Path.GetFileName(Path.GetDirectoryName(file)), profilename = Path.GetFileName(file) });
                }
            }

            License = new LicensePO();
            License.hardwareID = new ActivationProcessorWrapper(new FileUtility()).GetComputerActivationCode();
            // The hardware ID is filled in before this call, and its result decides both
            // PrivoTecPrintingEnabled and whether the host is joined below.
            licensed = License.GetLicense();

            printingHook = PrintingHook.SharedHooker();
            // Read on every print, so turning printing off, or lacking a licence, hands the job
            // straight back to the host with no restart.
            printingHook.ShouldLetMicrosoftPrintHandler = (hook, printerName) => !PrivoTecPrintingEnabled;
            printingHook.PrintHandler = Print;

            twilight = new Twilight(this);
            twilight.CheckForUpdates(false);

            // Without a licence no panes or window events are set up, though the hook and the
            // update check still run.
            if (licensed)
            {
                JoinHost();
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            // Disposes the hook so the host's printing is no longer diverted.
            printingHook.Dispose();
        }

        /// <summary>
        /// Only a missing key gives the fallback; any other exception propagates, and callers cast
        /// the result, so a stored value of the wrong type throws there.
        /// </summary>
        private static object ReadSetting(string key, object fallback)
        {
            try
            {
                return AppSettings.Get(key);
            }
            catch (KeyNotFoundException)
            {
                return fallback;
            }
        }

        /// <summary>
        /// Hosts the view in the window's task pane; the selection handlers find it there.
        /// </summary>
        private CustomTaskPane AddPane(MOTaskPaneView view, object window)
        {
            // The label is set once here; UpgradePOLicense refreshes it in every existing pane.
            view.lblLicense.Content = LicenseState();
            ElementHost elementHost = new ElementHost();
            elementHost.Dock = DockStyle.Fill;
            elementHost.Child = view;
            // CustomTaskPanes.Add takes a Windows Forms control, so the WPF view is wrapped twice;
            // Views relies on the ElementHost being the first control.
            UserControl control = new UserControl();
            control.Controls.Add(elementHost);
            CustomTaskPane pane = CustomTaskPanes.Add(control, "ZENVIRA® Office", window);
            pane.Width = 300;
            return pane;
        }

        private IEnumerable<MOTaskPaneView> Views
        {
            // The casts hold only for panes made by AddPane; a pane with any other control would
            // throw here.
            get { return CustomTaskPanes.Select(p => (MOTaskPaneView)((ElementHost)p.Control.Controls[0]).Child); }
        }

        public void ToggleCurrentPaneVisibility()
        {
            if (currentTaskPane != null)
            {
                currentTaskPane.Visible = !currentTaskPane.Visible;
            }
        }

        /// <summary>
        /// The licence as the pane shows it: trial days left, trial expired or licensed.
        /// </summary>
        internal string LicenseState()
        {
            // A zero licence counts as expired before the trial days are checked; a positive
            // licence with negative days reads as licensed, and a negative one as unknown.
            if (License.licensePO == 0)
            {
                return Resources.Trial_expired;
            }
            if (License.trialDaysLeft >= 0)
            {
                string days = License.trialDaysLeft == 1 ? Resources.Trial_0_day_left : Resources.Trial_0_days_left;
                // Every "0" in the resource text is replaced, so with 12 days left "0" becomes
                // "12"; exactly 1 day picks the singular text.
                return days.Replace("0", License.trialDaysLeft.ToString());
            }
            return License.licensePO > 0 ? Resources.License : Resources.Unknown;
        }

        public void UpgradePOLicense()
        {
            License.CreatePOLicense();
            // Only panes that already exist are refreshed; later ones read the new state in
            // AddPane.
            licensed = License.GetLicense();
            foreach (MOTaskPaneView view in Views)
            {
                view.lblLicense.Content = LicenseState();
            }
        }

        /// <summary>
        /// Keeps the language for the next start; the resources switch when the host starts again.
        /// </summary>
        public void SwitchLanguage(string language)
        {
            AppSettings.Set("Language", language);
        }

        #region Printing

        private void Print(PrintingHook sender, string printerName, byte[] devModeW, string printToFilename)
        {
            // A new GUID name keeps two prints from sharing one temporary file.
            string pdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            string title = ExportActiveDocument(pdfPath);
            Palettes palettes = ActivePalettes;
            // Any current book other than the coated one, the uncoated book included, counts as
            // not coated.
            bool coated = palettes.CurrentSpotColorPalette == palettes.CoatedSpotColorPalette;

            bool cancelled = false;
            PrintProgressWindow progressWindow = new PrintProgressWindow();
            progressWindow.Title = Resources.Printing;
            progressWindow.TextLabel.Content = Resources.Printing_;
            // This flag is shared by both threads: the window sets it, and the progress callback
            // and the final message read it.
            progressWindow.cancelDelegate = () => { cancelled = true; };
            Thread thread = new Thread(() =>
            {
                bool printed = false;
                try
                {
                    // The callback keeps conversion going while it returns true; a progress of 0.5
                    // with a Maximum of 100 sets the bar to 50.
                    printed = PrintDocument(pdfPath, palettes.SpotColorPalettes, coated, printerName, devModeW, printToFilename, title, (double progress) =>
                    {
                        RunLoop.PerformFunctionAsynchronouslyOnMainThread(() => { progressWindow.progressBar.Value = progress * progressWindow.progressBar.Maximum; });
                        return !cancelled;
                    });
                }
                finally
                {
                    // The temporary PDF is deleted even if printing throws, and the
                    // unsupported-printer message appears only when nothing printed and the user
                    // did not cancel.
                    File.Delete(pdfPath);
                    RunLoop.PerformFunctionAsynchronouslyOnMainThread(() =>
                    {
                        progressWindow.Dismiss();
                        if (!printed && !cancelled)
                        {
                            MessageBox.Show(Resources.The_selected_printer_is_not_supported_by_AlroVik, "ZENVIRA® Office");
                        }
                    });
                }
            });
            thread.Start();
            // The worker has already started; ShowDialog returns once the worker's posted Dismiss
            // closes the window.
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Converts the exported PDF to the default profile for the paper, or else to the
        /// printer's colour space, and prints it, or writes it to the print-to file.
        /// </summary>
        internal bool PrintDocument(string pdfPath, List<PrivoTecSpotColorPalette> books, bool coated, string printerName, byte[] devModeW, string printToFilename, string title, PrivoTecDocument.PrivoTecDocumentColorSpaceConversionDelegate progress)
        {
            using (PrivoTecPrinter printer = PrivoTecPrinter.GetPrinterWithName(printerName))
            using (PrivoTecDocument document = new PrivoTecDocument(pdfPath))
            {
                // The document is opened before this check; both usings dispose what they hold
                // whether or not the printer was found.
                if (printer == null)
                {
                    return false;
                }
                // The spot colour books are added before conversion so separations can be looked
                // up during it.
                document.AddSeparationLookupSpotColorPalettes(books);
                PrivoTecColorSpace colorSpace = null;
                if (useDefaultProfile)
                {
                    string paperType = coated ? "Quality" : "Economy";
                    // The first profile wins: for a coated print on driver "Brand DriverX PCL",
                    // DriverX\Quality.icc matches.
                    Profile profile = Profiles.FirstOrDefault(p => activePrinterDriver.Contains(p.driverName) && p.profilename.Contains(paperType));
                    if (profile == null)
                    {
                        // A missing or unusable default profile only shows a message, and printing
                        // falls back to the printer's current colour space.
                        ShowMessage(Resources.Could_not_find_a_default_profile);
                    }
                    else
                    {
                        try
                        {
                            colorSpace = new PrivoTecColorSpace(Path.Combine(baseDirectory, "Profiles", profile.driverName, profile.profilename));
                        }
                        catch (PrivoTecException)
                        {
                            ShowMessage(Resources.Could_not_use_the_default_profile);
                        }
                    }
                }
                // Whichever colour space is chosen, the printer's own included, is disposed when
                // this block ends.
                using (PrivoTecColorSpace target = colorSpace ?? printer.CurrentColorSpace)
                using (PrivoTecDocument converted = document.GetDocumentByConvertingToColorSpace(target, progress))
                {
                    if (converted == null)
                    {
                        // Print then shows the unsupported-printer message unless the user
                        // cancelled.
                        return false;
                    }
                    if (!String.IsNullOrEmpty(printToFilename))
                    {
                        // With a print-to file name the converted document is written there
                        // instead of sent to the printer.
                        return converted.WriteToFileAtPath(printToFilename) == PrivoTecError.kPrivoTecErrorNoError;
                    }
                    using (PrivoTecPrinterSettings settings = new PrivoTecPrinterSettings(devModeW, printerName))
                    {
                        return printer.PrintDocument(converted, settings, PrivoTecPrinter.PrivoTecScaleType.kPrivoTecScaleToFit, true, title);
                    }
                }
            }
        }

        private static void ShowMessage(string message)
        {
            // PrintDocument runs on the worker thread, so the message box is posted to the main
            // thread.
            RunLoop.PerformFunctionAsynchronouslyOnMainThread(() => MessageBox.Show(message, "ZENVIRA® Office"));
        }

        #endregion

        #region IUpdateSettingsProvider

        public bool IsApplicationBusy(object userState)
        {
            // The add-in never reports itself as busy to the update checker.
            return false;
        }

        public void UpdateCheckFinished(object userState)
        {
            System.Diagnostics.Trace.WriteLine("Update check finished", "Twilight");
        }

        public string GetAppcastUrl()
        {
            // A stored AppcastUrl setting replaces the built-in address.
            return (string)ReadSetting("AppcastUrl", "http://www.alralio.com/AlroVik/appcast.xml");
        }

        public System.Drawing.Icon GetApplicationIcon()
        {
            return System.Drawing.Icon.FromHandle(Resources.JALROVIK_symbol_rgb.GetHicon());
        }

        public int GetLanguageId()
        {
            // Resources.Culture was set from the Language setting at startup.
            return Resources.Culture.LCID;
        }

        public void DebuggingMessageReceived(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, "Twilight");
        }

        public string GetModulePath()
        {
            return typeof(ThisAddIn).Assembly.Location;
        }

        #endregion
    }
}
