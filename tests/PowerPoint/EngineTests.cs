/*
 * Exercises the engine wrappers the add-in relies on: colour-space and printer listing, writing a
 * document back out as PDF, the update checker reporting through its settings provider, and the
 * print hook forwarding a simulated print. The print-hook test gets the hook on HostThread, calls
 * a native simulator through P/Invoke, and waits on an event for the handler to run. It saves the
 * hook's two delegates first and puts them back in finally, so the test leaves the hook as it
 * found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AlraLio.Printing;
using PrivoTec;
using TwilightPlugin;
using Xunit;

namespace AlroVik.Tests
{
    public class EngineTests
    {
        [Fact]
        public void ColorSpacesAndPrintersAreListed()
        {
            var spaces = PrivoTecColorSpace.AllColorSpaces();
            Assert.NotEmpty(spaces);
            Assert.All(spaces, s => Assert.False(string.IsNullOrEmpty(s.Description)));
            // At least one listed colour space is expected to be device CMYK with four components.
            Assert.Contains(spaces, s => s.ColorSpace == PrivoTecColorSpace.PrivoTecColorSpaceModel.kPrivoTecColorSpaceModelDeviceCMYK && s.NumberOfComponents == 4);

            // Single() makes the test expect exactly one printer; it throws if there are none or
            // several.
            PrivoTecPrinter printer = PrivoTecPrinter.GetPrinters().Single();
            Assert.Equal(printer.Name, PrivoTecPrinter.GetPrinterWithName(printer.Name).Name);
            // Besides matching names, the printer found by name is expected to equal the listed
            // one under the class's own equality.
            Assert.Equal(printer, PrivoTecPrinter.GetPrinterWithName(printer.Name));
            using (PrivoTecPrinterSettings settings = new PrivoTecPrinterSettings(null, printer.Name))
            {
                // A page format other than the enum's default value shows the settings were filled
                // in for that printer; the using block disposes them.
                Assert.NotEqual(default(PrivoTecPrinterSettings.PrivoTecPrinterSettingsPageFormat), settings.PageFormat);
            }
            Assert.False(string.IsNullOrEmpty(printer.DriverName));
            // An unknown printer name is expected to give null rather than throw.
            Assert.Null(PrivoTecPrinter.GetPrinterWithName("No such printer"));
        }

        [Fact]
        public void DocumentIsWrittenBackAsItsPdf()
        {
            // A minimal PDF: one catalog object and a trailer whose Root points at it.
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
            // Path.GetTempFileName creates an empty file, so the write has to replace what is
            // already at the path.
            string path = Path.GetTempFileName();
            using (PrivoTecDocument document = new PrivoTecDocument(pdf))
            {
                Assert.Equal(PrivoTecError.kPrivoTecErrorNoError, document.WriteToFileAtPath(path));
            }
            // The written file must match the input byte for byte, so the document is expected to
            // write back exactly the bytes it was built from.
            Assert.Equal(pdf, File.ReadAllBytes(path));
            File.Delete(path);
        }

        /// <summary>
        /// Provider double: it records the last debugging message and whether the check finished,
        /// and returns fixed values for the rest (never busy, an appcast URL on localhost, window
        /// 0, no icon, language id 9, the test assembly's path).
        /// </summary>
        private class UpdateSettings : IUpdateSettingsProvider
        {
            public string Message;
            public bool Finished;
            public bool IsApplicationBusy(object userState) { return false; }
            public void UpdateCheckFinished(object userState) { Finished = true; }
            public string GetAppcastUrl() { return "http://localhost/appcast.xml"; }
            public int GetMainWindow() { return 0; }
            public System.Drawing.Icon GetApplicationIcon() { return null; }
            public int GetLanguageId() { return 9; }
            public void DebuggingMessageReceived(string message) { Message = message; }
            public string GetModulePath() { return typeof(EngineTests).Assembly.Location; }
        }

        [Fact]
        public void UpdateCheckReportsBackThroughTheProvider()
        {
            UpdateSettings provider = new UpdateSettings();
            // The asserts follow with no wait, so the check must have reported both the message
            // and the finish by the time CheckForUpdates returns.
            new Twilight(provider).CheckForUpdates(true);
            // The debugging message is expected to mention the appcast URL the provider supplied.
            Assert.Contains("http://localhost/appcast.xml", provider.Message);
            Assert.True(provider.Finished);
        }

        /// <summary>
        /// CharSet.Unicode marshals the driver, device and file strings as UTF-16; the int result
        /// is checked against 1 and 0 below.
        /// </summary>
        [DllImport("libprinthook.so", CharSet = CharSet.Unicode)]
        private static extern int ZenviraHookSimulatePrint(string driver, string device, byte[] devModeW, uint devModeWSize, string printToFilename);

        [Fact]
        public void PrintHookHandsThePrintToTheHandlerOnItsThread()
        {
            PrintingHook hook = null;
            // The thread ids start at different values (0 and -1), so the later equality check
            // cannot pass unless both were really set.
            int hookThread = 0, handlerThread = -1;
            byte[] received = null;
            string receivedPrinter = null;
            ManualResetEvent printed = new ManualResetEvent(false);
            // The hook is obtained on HostThread, and its handler is expected to be called back on
            // that same thread, which the thread-id comparison below checks.
            HostThread.Run(() => { hook = PrintingHook.SharedHooker(); hookThread = Thread.CurrentThread.ManagedThreadId; });
            // Saved so finally can restore whatever delegates the hook held before this test.
            var shouldLet = hook.ShouldLetMicrosoftPrintHandler;
            var handler = hook.PrintHandler;
            try
            {
                hook.ShouldLetMicrosoftPrintHandler = null;
                // With no ShouldLetMicrosoftPrintHandler delegate set, the simulated print is
                // expected to return 1; once a delegate refuses, it is expected to return 0.
                Assert.Equal(1, ZenviraHookSimulatePrint("driver", "Printer", null, 0, null));

                hook.ShouldLetMicrosoftPrintHandler = (sender, printerName) => false;
                hook.PrintHandler = (sender, printerName, devModeW, printToFilename) =>
                {
                    handlerThread = Thread.CurrentThread.ManagedThreadId;
                    receivedPrinter = printerName;
                    received = devModeW;
                    printed.Set();
                };
                byte[] devMode = { 1, 2, 3, 4 };
                Assert.Equal(0, ZenviraHookSimulatePrint("driver", "Printer", devMode, (uint)devMode.Length, null));
                // The caller's buffer is changed right after the call, yet the handler must still
                // see 1, 2, 3, 4, so the hook is expected to copy the devmode before returning.
                devMode[0] = 9;
                // The handler runs on the host thread, not the caller's, so the test waits up to
                // 10 seconds for the event.
                Assert.True(printed.WaitOne(10000));
                Assert.Equal(hookThread, handlerThread);
                Assert.Equal("Printer", receivedPrinter);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, received);

                printed.Reset();
                Assert.Equal(0, ZenviraHookSimulatePrint("driver", "Printer", null, 0, null));
                Assert.True(printed.WaitOne(10000));
                // A null devmode with size 0 is expected to reach the handler as null, not as an
                // empty array.
                Assert.Null(received);
            }
            finally
            {
                hook.ShouldLetMicrosoftPrintHandler = shouldLet;
                hook.PrintHandler = handler;
            }
        }
    }
}
