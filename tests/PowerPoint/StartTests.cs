/*
 * The StartedAddIn fixture starts the add-in once for the whole class, on HostThread. Before that
 * it clears the licence key, stores a fresh trial and keeps German as the language. The tests then
 * check what startup applied and the add-in's later actions. xUnit passes the same fixture to
 * every test, so the tests that flip the printing switch or add a task pane undo that at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AlraLio.Printing;
using AlroVik.Utils.License;
using GalsaLio.Properties;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using PrivoTec;
using ServiceToolLibrary.ActivationLogic;
using ServiceToolLibrary.Utils;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace AlroVik.Tests
{
    /// <summary>
    /// PowerPoint with no document window yet starts the add-in as VSTO does, behind a stored trial.
    /// </summary>
    public class StartedAddIn
    {
        /// <summary>
        /// Kept so tests can reach the ribbons the add-in built through this factory.
        /// </summary>
        public readonly Factory Factory = new Factory();
        public ThisAddIn AddIn;

        public StartedAddIn()
        {
            HostThread.Run(() =>
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AppSettings.SettingsFilePath));
                // Removing the key first makes the trial stored below a new one, which is why the
                // licence state later shows 30 or 31 days.
                Registry.CurrentUser.DeleteSubKeyTree("Software\\AlraLio\\AlroVik", false);
                LicensePO trial = new LicensePO { hardwareID = new ActivationProcessorWrapper(new FileUtility()).GetComputerActivationCode() };
                trial.ApplyPOLicense();
                // Set before OnStartup, which is expected to read the kept language and switch the
                // resources to German.
                AppSettings.Set("Language", "de");
                AddIn = new ThisAddIn(Factory, new PowerPoint.Application());
                AddIn.OnStartup();
            });
        }
    }

    public class StartTests : IClassFixture<StartedAddIn>
    {
        private readonly StartedAddIn started;

        public StartTests(StartedAddIn started)
        {
            this.started = started;
        }

        [Fact]
        public void StartAppliesKeptLanguageLicenceAndPrintingSwitch()
        {
            ThisAddIn addIn = started.AddIn;
            Assert.Equal("de", Resources.Culture.Name);
            // The translated Cancel string shows the German resources are in use, not just the
            // culture name.
            Assert.Equal("Abbrechen", Resources.Cancel);
            Assert.Matches("3[01]", addIn.LicenseState());

            PrintingHook hook = PrintingHook.SharedHooker();
            Assert.True(addIn.PrivoTecPrintingEnabled);
            // While printing is enabled, the hook refuses ShouldLetMicrosoftPrintHandler for the
            // PrivoTec PDF printer. Turning it off stores false and makes the hook let the print
            // through.
            Assert.False(hook.ShouldLetMicrosoftPrintHandler(hook, "PrivoTec PDF"));
            addIn.PrivoTecPrintingEnabled = false;
            // Comparing with the bool false (not the text) means the setting is expected to be
            // stored as a bool.
            Assert.Equal(false, AppSettings.Get("Enabled"));
            Assert.True(hook.ShouldLetMicrosoftPrintHandler(hook, "PrivoTec PDF"));
            // Switched back on so the shared fixture stays enabled for the other tests.
            addIn.PrivoTecPrintingEnabled = true;
        }

        [Fact]
        public void LanguageIsKeptForTheNextStart()
        {
            started.AddIn.SwitchLanguage("fr");
            Assert.Equal("fr", AppSettings.Get("Language"));
        }

        [Fact]
        public void RibbonButtonTogglesTheCurrentPane()
        {
            ThisAddIn addIn = started.AddIn;
            // The pane is created on the host thread; the first item of the first group, tab and
            // ribbon is taken to be the toggle button.
            HostThread.Run(() => addIn.currentTaskPane = addIn.CustomTaskPanes.Add(new UserControl(), "pane"));
            RibbonButton button = (RibbonButton)started.Factory.GetRibbonFactory().Ribbons[0].Tabs[0].Groups[0].Items[0];
            bool visible = addIn.currentTaskPane.Visible;
            button.PerformClick();
            Assert.NotEqual(visible, addIn.currentTaskPane.Visible);
            // Removing the pane and clearing the field leaves the shared add-in with no current
            // pane.
            addIn.CustomTaskPanes.Remove(addIn.currentTaskPane);
            addIn.currentTaskPane = null;
        }
    
        [Fact]
        public void PrintingConvertsThenPrintsOrWritesThePrintToFile()
        {
            ThisAddIn addIn = started.AddIn;
            addIn.useDefaultProfile = false;
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // PRIVOTEC_SPOOL directs the output into the temp folder, where the first print is
            // expected to appear named after the title, as Deck.pdf.
            Environment.SetEnvironmentVariable("PRIVOTEC_SPOOL", folder);
            string pdf = Path.Combine(folder, "export.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
            List<PrivoTecSpotColorPalette> books = new List<PrivoTecSpotColorPalette>();
            double progressSeen = -1;

            // A progress callback that returns true lets printing go on; the last value it saw
            // must lie between 0 and 1.
            Assert.True(addIn.PrintDocument(pdf, books, true, "PrivoTec PDF", null, null, "Deck", p => { progressSeen = p; return true; }));
            Assert.True(File.Exists(Path.Combine(folder, "Deck.pdf")));
            Assert.InRange(progressSeen, 0, 1);

            string printTo = Path.Combine(folder, "to-file.pdf");
            // When a print-to-file path is given, the output is expected at that path.
            Assert.True(addIn.PrintDocument(pdf, books, false, "PrivoTec PDF", null, printTo, "Deck", null));
            Assert.True(File.Exists(printTo));

            // A callback that returns false cancels: PrintDocument gives false and the target file
            // is never created.
            Assert.False(addIn.PrintDocument(pdf, books, true, "PrivoTec PDF", null, Path.Combine(folder, "cancelled.pdf"), "Deck", p => false));
            Assert.False(File.Exists(Path.Combine(folder, "cancelled.pdf")));
            // An unknown printer name is expected to make PrintDocument return false.
            Assert.False(addIn.PrintDocument(pdf, books, true, "No such printer", null, null, "Deck", null));
            Directory.Delete(folder, true);
        }
    }
}
