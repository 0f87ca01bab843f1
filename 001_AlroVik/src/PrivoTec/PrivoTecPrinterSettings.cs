/*
 * Wraps a native printer-settings object from PrivoTec.dll, identified by the ClassPtr handle that
 * PrivoTecBase keeps. The wrapper is either created here from a DEVMODEW byte buffer and a printer
 * name, in which case it owns the object, or built around an existing handle with an ownership
 * flag. OnDispose deletes the native object only when this wrapper owns it. The properties pass
 * ClassPtr to native getters, and strings cross as UTF-8 through a custom marshaler.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivoTec
{
    /// <summary>
	/// Encapsulates a driver settings
    /// </summary>
    public class PrivoTecPrinterSettings : PrivoTecBase
    {
        /// <summary>
        /// DLL Import Statements
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")]
        private extern static String PrivoTecPrinterSettingsGetPrinterName(IntPtr setRef);

        /// <summary>
        /// Frees the native object; in the shown code it is called only from OnDispose, for owned
        /// handles.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static void PrivoTecPrinterSettingsDelete(IntPtr setRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static void PrivoTecPrinterSettingsAddSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] String name, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] String value);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static void PrivoTecPrinterSettingsRemoveSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] String name);

        /// <summary>
        /// The returned value arrives as UTF-8 and is converted by the custom marshaler.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")]
        private extern static String PrivoTecPrinterSettingsGetSetting(IntPtr setRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] String name);

        /// <summary>
        /// Fills outFormat in place and reports failure through the returned error code instead of
        /// throwing.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static PrivoTecError PrivoTecPrinterSettingsGetPageFormat(IntPtr setRef, ref PrivoTecPrinterSettingsPageFormat outFormat);

        /// <summary>
        /// The native value maps straight onto the enum below, so its numbering must stay 0 for
        /// portrait and 1 for landscape.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static PrivoTecPrinterSettingsOrientation PrivoTecPrinterSettingsGetOrientation(IntPtr setRef);

        /// <summary>
        /// The printer name is passed here as a UTF-16 wide string, unlike the UTF-8 strings of the
        /// other calls.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static IntPtr PrivoTecPrinterSettingsCreateWitDEVMODE(byte[] devModeW, [MarshalAs(UnmanagedType.LPWStr)] String printerName);

        /// <summary>
        /// With isOwned false, the wrapper takes a handle that something else frees, and never
        /// deletes it itself.
        /// </summary>
        protected internal PrivoTecPrinterSettings(IntPtr setRef, bool isOwned)
            : base(setRef, isOwned)
       {
       }

       /// <summary>
       /// The handle returned by the native create call is owned, so disposing this wrapper deletes
       /// it.
       /// </summary>
       public PrivoTecPrinterSettings(byte[] devModeW, String printerName)
            : base(PrivoTecPrinterSettingsCreateWitDEVMODE(devModeW, printerName), true)
        {

        }

        protected override void OnDispose()
        {
            // A zero handle or an unowned one is left alone, so borrowed handles are never deleted
            // here.
            if (ClassPtr != IntPtr.Zero && Owned)
            {
                PrivoTecPrinterSettingsDelete(ClassPtr);
            }
        }

        /// <summary>
        /// Gets the printer name
        /// </summary>
        public String PrinterName
        {
            get
            {
                return PrivoTecPrinterSettingsGetPrinterName(ClassPtr);
            }
        }

        /// <summary>
        /// Gets the printer settings page format
        /// </summary>
        public PrivoTecPrinterSettingsPageFormat PageFormat
        {
            get
            {
                // The struct starts with zeroed fields, which the native call overwrites.
                PrivoTecPrinterSettingsPageFormat format = new PrivoTecPrinterSettingsPageFormat();
                PrivoTecError error = PrivoTecPrinterSettingsGetPageFormat(ClassPtr, ref format);
                if (error != PrivoTecError.kPrivoTecErrorNoError)
                {
                    // Raise always throws, so the format is returned only when the native call
                    // reported no error.
                    PrivoTecException.Raise("Page format unavailable: " + error);
                }
                return format;
            }
        }

        /// <summary>
        /// Gets printer setting orientation
        /// </summary>
        public PrivoTecPrinterSettingsOrientation Orientation
        {
            get
            {
                return PrivoTecPrinterSettingsGetOrientation(ClassPtr);
            }
        }

        /// <summary>
        /// Filled by the native call through ref. The field order and types must match the native
        /// layout, so do not reorder them. The name stays the engine's, so it is kept as its
        /// pointer: a struct field takes no custom marshaler.
        /// </summary>
        public struct PrivoTecPrinterSettingsPageFormat
        {
            private IntPtr name;
            private Double width, length, left, bottom, right, top;
        }

        /// <summary>
        /// Printer Setting Orientation
        /// </summary>
        public enum PrivoTecPrinterSettingsOrientation
        {
            /// <summary>
            /// Portrait Orientation
            /// </summary>
            kPrivoTecPrinterSettingsOrientationPortrait = 0,

            /// <summary>
            /// LandScape Orientation
            /// </summary>
            kPrivoTecPrinterSettingsOrientationLandscape,
        };
    }
}
