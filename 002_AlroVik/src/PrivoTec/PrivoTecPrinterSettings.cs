/*
 * Wraps a native printer-settings object that is held by pointer, and exposes its printer name,
 * page format and orientation as read-only properties, each of which queries the native library on
 * the class pointer. An instance either takes an existing pointer with an ownership flag, or
 * builds a new owned native object from a wide-character DEVMODE byte buffer and a printer name.
 * Disposing deletes the native object only when it is owned and the pointer is non-zero. Strings
 * pass through a UTF-8 custom marshaler, except the printer name given at creation, which is sent
 * as a wide string.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivoTec
{
	public class PrivoTecPrinterSettings : PrivoTecBase
	{
		#region Dll Imports
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsGetPrinterName")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")]
		static extern string PrivoTecPrinterSettingsGetPrinterName(IntPtr setRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsDelete")]
		static extern void PrivoTecPrinterSettingsDelete(IntPtr setRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsAddSetting")]
		static extern void PrivoTecPrinterSettingsAddSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string name, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string value);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsRemoveSetting")]
		static extern void PrivoTecPrinterSettingsRemoveSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string name);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsGetSetting")]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")]
		static extern string PrivoTecPrinterSettingsGetSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string name);

		/// <summary>
		/// Reports success or failure as a PrivoTecError and fills the caller's struct through the
		/// reference, so the struct layout must match the native one.
		/// </summary>
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsGetPageFormat")]
		static extern PrivoTecError PrivoTecPrinterSettingsGetPageFormat(IntPtr setRef, ref PrivoTecPrinterSettingsPageFormat outFormat);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsGetOrientation")]
		static extern PrivoTecPrinterSettingsOrientation PrivoTecPrinterSettingsGetOrientation(IntPtr setRef);

		/// <summary>
		/// The DEVMODE arrives as a raw byte array, so the native side interprets its layout; the
		/// printer name is marshalled as UTF-16, unlike the UTF-8 strings elsewhere.
		/// </summary>
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PrivoTecPrinterSettingsCreateWitDEVMODE")]
		static extern IntPtr PrivoTecPrinterSettingsCreateWitDEVMODE(byte[] devModeW, [MarshalAs(UnmanagedType.LPWStr)] string printerName);
		#endregion
		#region Constructors and Cleanup
		/// <summary>
		/// With isOwned false, this wrapper never deletes the native object; whoever handed over
		/// the pointer stays responsible for freeing it.
		/// </summary>
		internal protected PrivoTecPrinterSettings(System.IntPtr setRef, bool isOwned):base(setRef, isOwned)
		{
		}
		/// <summary>
		/// The freshly created native pointer is registered as owned, so disposing this wrapper is
		/// what frees it.
		/// </summary>
		public PrivoTecPrinterSettings(byte[] devModeW, string printerName):base(PrivoTecPrinterSettingsCreateWitDEVMODE(devModeW, printerName), true)
		{			
		}
		
		protected override void OnDispose()
		{
			// A zero pointer has nothing to free, and an unowned pointer belongs to someone else,
			// so deleting it here would free it twice.
			if( this.ClassPtr != IntPtr.Zero && this.Owned )
				PrivoTecPrinterSettingsDelete(this.ClassPtr);
		}
		#endregion
		#region Public Properties
		public string PrinterName
		{
			get
			{
				return PrivoTecPrinterSettingsGetPrinterName(ClassPtr);
			}
		}
		public PrivoTecPrinterSettingsPageFormat PageFormat
		{
			get
			{
				// The struct starts with a zero name pointer and zero doubles, and the native call
				// overwrites it through the reference.
				PrivoTecPrinterSettingsPageFormat pageFormat = new PrivoTecPrinterSettingsPageFormat();
				PrivoTecError error = PrivoTecPrinterSettingsGetPageFormat( ClassPtr, ref pageFormat);
				// Any result other than kPrivoTecErrorNoError is passed to
				// PrivoTecException.Raise, and the message carries the error value's name.
				if (error != PrivoTecError.kPrivoTecErrorNoError)
					PrivoTecException.Raise("Page format unavailable: " + error);
				return pageFormat;
			}
		}
		public PrivoTecPrinterSettingsOrientation Orientation
		{
			get
			{
				return PrivoTecPrinterSettingsGetOrientation(ClassPtr);
			}
		}
		#endregion
		#region inner class PrivoTecPrinterSettingsPageFormat

        /// <summary>
        /// Values are returned straight from the native call, so Portrait 0 and the implicit
        /// Landscape 1 must match the native numbering.
        /// </summary>
        public enum PrivoTecPrinterSettingsOrientation
        {
            kPrivoTecPrinterSettingsOrientationPortrait = 0,
            kPrivoTecPrinterSettingsOrientationLandscape
        }

        /// <summary>
        /// Field order and types mirror the native page-format layout and must not be reordered,
        /// since the struct is filled by reference across P/Invoke. The name stays the engine's, so
        /// it is kept as its pointer: a struct field takes no custom marshaler.
        /// </summary>
        public struct PrivoTecPrinterSettingsPageFormat
        {
            #region MembersData

            IntPtr name;

            double width;
            double length;
            double left;
            double bottom;
            double right;
            double top;
            #endregion MembersData

        }

        #endregion inner class PrivoTecPrinterSettingsPageFormat
    }
}
