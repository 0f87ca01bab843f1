/*
 * Installs a native print hook through PrintHook.dll and turns its two callbacks into managed
 * handler calls. The static callbacks reach the single instance through globalHooker, which
 * SharedHooker creates once and then reuses. The query callback answers on the native caller's
 * thread and returns true when no ShouldLetMicrosoftPrintHandler is set. The print callback stores
 * its arguments in the dispatch fields and posts Dispatched_OnHandlePrint to the thread that built
 * the hidden control, where PrintHandler runs later. Disposing or finalizing unpatches the hook
 * once.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AlraLio.Printing
{
	public class PrintingHook : IDisposable
	{
		private delegate void DispatchDelegate();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate bool Internal_PrintingHookShouldLetMicrosoftPrint([MarshalAs(UnmanagedType.LPWStr)] string driver, [MarshalAs(UnmanagedType.LPWStr)] string device);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void Internal_PrintingHookPrint([MarshalAs(UnmanagedType.LPWStr)] string driver, [MarshalAs(UnmanagedType.LPWStr)] string device, IntPtr devModeW, uint devModeWSize, [MarshalAs(UnmanagedType.LPWStr)] string printToFilename);

		public delegate bool PrintingHookShouldLetMicrosoftPrint(PrintingHook sender, string printerName);

		public delegate void PrintingHookPrint(PrintingHook sender, string printerName, byte[] devModeW, string printToFilename);

		public PrintingHookShouldLetMicrosoftPrint ShouldLetMicrosoftPrintHandler;

		public PrintingHookPrint PrintHandler;

		/// <summary>
		/// Native code keeps only a function pointer, so holding each delegate in a field keeps it
		/// reachable for as long as this instance is.
		/// </summary>
		private Internal_PrintingHookShouldLetMicrosoftPrint HandleShouldLetMicrosoftPrint = OnHandleShouldLetMicrosoftPrint;

		private Internal_PrintingHookPrint HandlePrint = OnHandlePrint;

		private Control dispatchControl;

		private string dispatchDevice;

		private byte[] dispatchDevMode;

		private string dispatchFilename;

		[DllImport("PrintHook.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ZenviraHookPatch(Internal_PrintingHookShouldLetMicrosoftPrint shouldLetPrint, Internal_PrintingHookPrint handlePrint);

		[DllImport("PrintHook.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ZenviraHookUnpatch();

		private static PrintingHook globalHooker;

		private bool _disposed = false;

		public static PrintingHook SharedHooker()
		{
			if (globalHooker == null)
			{
				globalHooker = new PrintingHook();
			}
			return globalHooker;
		}

		private PrintingHook()
		{
			// CreateControl only makes a handle while the control is visible, so it is shown
			// briefly; BeginInvoke needs that handle, which ties the posted work to this thread.
			dispatchControl = new Control();
			dispatchControl.Visible = true;
			dispatchControl.CreateControl();
			dispatchControl.Visible = false;
			ZenviraHookPatch(HandleShouldLetMicrosoftPrint, HandlePrint);
		}

		private void OnDispose()
		{
			ZenviraHookUnpatch();
		}

		private static bool OnHandleShouldLetMicrosoftPrint(string driver, string device)
		{
			if (globalHooker.ShouldLetMicrosoftPrintHandler != null)
			{
				return globalHooker.ShouldLetMicrosoftPrintHandler(globalHooker, device);
			}
			return true;
		}

		private void Dispatched_OnHandlePrint()
		{
			if (PrintHandler != null)
			{
				PrintHandler(this, dispatchDevice, dispatchDevMode, dispatchFilename);
			}
		}

		private static void OnHandlePrint(string driver, string device, IntPtr devModeW, uint devModeWSize, string printToFilename)
		{
			globalHooker.dispatchDevice = device;
			globalHooker.dispatchFilename = printToFilename;
			// Reset to null so a zero-size callback does not pass on bytes from the previous
			// print; otherwise the bytes are copied, e.g. a size of 220 gives a byte[220], so the
			// deferred handler never reads the native pointer.
			globalHooker.dispatchDevMode = null;
			if (devModeWSize > 0)
			{
				globalHooker.dispatchDevMode = new byte[devModeWSize];
				Marshal.Copy(devModeW, globalHooker.dispatchDevMode, 0, (int)devModeWSize);
			}
			globalHooker.dispatchControl.BeginInvoke(new DispatchDelegate(globalHooker.Dispatched_OnHandlePrint));
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// The flag makes a second Dispose, or the later finalizer, skip unpatching.
			if (!_disposed)
			{
				OnDispose();
				_disposed = true;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
			}
		}

		~PrintingHook()
		{
			Dispose(false);
		}
	}
}
