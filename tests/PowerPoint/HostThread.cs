using System;
using System.Threading;
using System.Windows.Forms;

namespace AlroVik.Tests
{
    /// <summary>
    /// The host's UI thread: Office starts an add-in, raises its events and calls the print hook
    /// back on one thread that runs a message loop.
    /// </summary>
    static class HostThread
    {
        private static Control invoker;

        static HostThread()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Control control = new Control();
            Thread thread = new Thread(() =>
            {
                IntPtr handle = control.Handle;
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            invoker = control;
        }

        public static void Run(Action action)
        {
            invoker.Invoke(action);
        }
    }
}
