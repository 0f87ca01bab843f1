/*
 * Drives LicensePO through a trial, an activation the server refuses and an unreachable server,
 * and feeds the response decoder bad input. xUnit builds a new instance for each test, so every
 * test starts with no licence key under HKCU and no settings file, and with this machine's
 * hardware ID recomputed. The activation tests point the web service URL setting at loopback: a
 * running RegistrationServer gives a live refusal, and a port freed right after binding gives a
 * server nobody answers on.
 */
using System;
using System.Linq;
using AlroVik.Utils.License;
using GalsaLio.Properties;
using Microsoft.Win32;
using RegistrationService;
using ServiceToolLibrary.ActivationLogic;
using ServiceToolLibrary.Utils;
using Xunit;

namespace AlroVik.Tests
{
    public class LicenceTests
    {
        private const string Key = "Software\\AlraLio\\AlroVik";
        private readonly LicensePO license = new LicensePO();

        public LicenceTests()
        {
            // The settings folder is created first, because File.Delete throws when the directory
            // is missing.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AlroVikSettings.SettingsFilePath));
            // false: no exception when the key is already absent.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            System.IO.File.Delete(AlroVikSettings.SettingsFilePath);
            license.hardwareID = new ActivationProcessorWrapper(new FileUtility()).GetComputerActivationCode();
        }

        private static object StoredLicense()
        {
            // CreateSubKey opens the key or creates it, so the read gives null instead of failing
            // when nothing was stored.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                return key.GetValue("License");
            }
        }

        [Fact]
        public void TrialIsStoredAndHonouredFromRegistryThenSettings()
        {
            // With no activation code set, ApplyPOLicense is expected to start a trial: licence
            // type 2 with 30 or 31 days left.
            Assert.Equal(LicensePO.LicenseStatus.OK, license.ApplyPOLicense());

            Assert.True(license.GetLicense());
            Assert.Equal(2, license.licensePO);
            Assert.InRange(license.trialDaysLeft, 30, 31);

            // After the registry copy is deleted, a new LicensePO still finds the trial, so it
            // must also be kept in the settings file, and reading it is expected to write the
            // registry value back.
            Registry.CurrentUser.DeleteSubKeyTree(Key);
            LicensePO restarted = new LicensePO { hardwareID = license.hardwareID };
            Assert.True(restarted.GetLicense());
            Assert.Equal(2, restarted.licensePO);
            Assert.NotNull(StoredLicense());
        }

        [Fact]
        public void ActivationRefusedByServerStoresNothing()
        {
            using (RegistrationServer server = new RegistrationServer())
            {
                server.Start(null);
                // This setting holds the web service URL, so pointing it at the local server sends
                // the activation there.
                Settings.Default["GalsaLio_com_alralio_www_RegistrationWebService"] = server.Url;
                license.activationCode = "a3-1234";
                Assert.Equal(LicensePO.LicenseStatus.InvalidLicense, license.ApplyPOLicense());
            }
            // A refusal must leave neither the registry value nor a License entry in the settings.
            Assert.Null(StoredLicense());
            Assert.Throws<KeyNotFoundException>(() => AlroVikSettings.Get("License"));
        }

        [Fact]
        public void UnreachableServerIsInvalidServer()
        {
            // Binding to port 0 and stopping at once yields a port that is free and has no
            // listener, so the connection is refused.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Settings.Default["GalsaLio_com_alralio_www_RegistrationWebService"] = "http://localhost:" + port + "/RegistrationWebService.asmx";
            license.activationCode = "a3-1234";
            Assert.Equal(LicensePO.LicenseStatus.InvalidServer, license.ApplyPOLicense());
        }

        [Fact]
        public void EmptyResponseIsRefusedAndTemporaryFileRemoved()
        {
            ActivationProcessorWrapper wrapper = new ActivationProcessorWrapper(new FileUtility());
            int webResult;
            Assert.False(wrapper.DecodeResponse("", "a3-1234", license.hardwareID, out webResult));
            // An empty response fails before any decoding and reports webResult as -1.
            Assert.Equal(-1, webResult);

            string[] before = System.IO.Directory.GetFiles(System.IO.Path.GetTempPath());
            Assert.False(wrapper.DecodeResponse("response", "a3-1234", license.hardwareID, out webResult));
            // Comparing the temp folder before and after shows that decoding an invalid response
            // leaves no new temporary file behind.
            Assert.Empty(System.IO.Directory.GetFiles(System.IO.Path.GetTempPath()).Except(before));
        }
    }
}
