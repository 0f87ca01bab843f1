/*
 * Stores a license made from this machine's activation code plus language and text-search settings
 * in a cleared per-user registry key, then starts the Word add-in on a host thread and checks that
 * it picks them up before shutting it down.
 */
using AlraLio.Printing;
using AlroVik.Utils.License;
using GalsaLio.Properties;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using ServiceToolLibrary.ActivationLogic;
using ServiceToolLibrary.Utils;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlroVik.Tests
{
    public class WordStartTests
    {
        [Fact]
        public void TrialIsStoredAndTheStartHonoursItWithTheKeptSettings()
        {
            // Creates the settings file's folder before the AppSettings.Set calls below write to
            // it.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AppSettings.SettingsFilePath));
            // Passing false means no exception is thrown when the key is absent, so a first run
            // also starts clean.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\AlraLio\\AlroVik", false);
            LicensePO trial = new LicensePO { hardwareID = new ActivationProcessorWrapper(new FileUtility()).GetComputerActivationCode() };
            Assert.Equal(LicensePO.LicenseStatus.OK, trial.ApplyPOLicense());
            AppSettings.Set("Language", "nl");
            AppSettings.Set("TextSearchEnabled", false);

            ThisAddIn addIn = null;
            // addIn is assigned inside the lambda and read by the assertions after this call
            // returns.
            HostThread.Run(() =>
            {
                addIn = new ThisAddIn(new Factory(), new Word.Application());
                addIn.OnStartup();
            });

            Assert.Equal(2, addIn.License.licensePO);
            // The unanchored pattern passes for any state text containing 30 or 31.
            Assert.Matches("3[01]", addIn.LicenseState());
            Assert.Equal("nl", Resources.Culture.Name);
            Assert.False(addIn.TextSearchEnabled);
            addIn.TextSearchEnabled = true;
            Assert.Equal(true, AppSettings.Get("TextSearchEnabled"));

            PrintingHook hook = PrintingHook.SharedHooker();
            Assert.False(hook.ShouldLetMicrosoftPrintHandler(hook, "PrivoTec PDF"));
            HostThread.Run(() => addIn.OnShutdown());
        }
    }
}
