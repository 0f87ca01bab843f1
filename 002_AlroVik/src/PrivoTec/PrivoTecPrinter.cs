/*
 * Wraps a native printer handle from PrivoTec.dll. Static lookups return a printer by name, the
 * default printer or the full list, and instance members read or set its colour spaces, print
 * settings, name, licence and PostScript state, and print a document. Printers from the lookups
 * are wrapped as not owned, so OnDispose deletes the native printer only for wrappers built as
 * owned. Lists come from a two-call pattern: the first call reports a count, and the second fills
 * an array of that size.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AlraLio.Marshaler;

namespace PrivoTec
{
    public class PrivoTecPrinter : PrivoTecBase
    {
        /// <summary>
        /// isOwned becomes Owned, which decides whether OnDispose deletes the native printer.
        /// </summary>
        protected internal PrivoTecPrinter(IntPtr printerRef, bool isOwned) : base(printerRef, isOwned) { }

        /// <summary>
        /// A zero handle from the engine yields null. A found printer is wrapped as not owned, so
        /// disposing the wrapper leaves the native printer alone.
        /// </summary>
        public static PrivoTecPrinter GetPrinterWithName(string name) 
        {
            IntPtr printerRef = PrivoTecPrinterGetPrinterWithName(name);
            if (printerRef != IntPtr.Zero)
            {
                return new PrivoTecPrinter(printerRef, false);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetPrinterWithName: null for a zero handle, otherwise a wrapper that
        /// does not own it.
        /// </summary>
        public static PrivoTecPrinter GetDefaultPrinter()
        {
            IntPtr printerRef = PrivoTecPrinterGetDefaultPrinter();
            if (printerRef != IntPtr.Zero)
            {
                return new PrivoTecPrinter(printerRef, false);
            }
            return null;
        }

        public static List<PrivoTecPrinter> GetPrinters()
        {

            List<PrivoTecPrinter> printers = new List<PrivoTecPrinter>();
            IntPtr[] printerRefs = null;
            UInt32 allocSize = 0;

            // The first call passes a null array and relies on the engine to report the count
            // through allocSize. For example, a count of 3 leads to a 3-slot array and a second
            // call that fills it, and the loop then uses allocSize as that call left it. A count
            // of 0 skips all of this and returns an empty list.
            PrivoTecPrinterGetPrinters(printerRefs, ref allocSize);
            if (allocSize > 0)
            {
                printerRefs = new IntPtr[allocSize];
                PrivoTecPrinterGetPrinters(printerRefs, ref allocSize);
                for (UInt32 i = 0; i < allocSize; i++)
                {
                    // Listed printers are wrapped as not owned, so OnDispose never deletes them.
                    printers.Add(new PrivoTecPrinter(printerRefs[i], false));
                }

            }
            return printers;
        }

        public override bool Equals(object obj)
        {
            // Null and objects of other types compare unequal without calling the engine.
            PrivoTecPrinter printer = obj as PrivoTecPrinter;
            if (printer == null)
            {
                return false;
            }

            // The engine decides equality, and a nonzero result counts as equal.
            return PrivoTecPrinterIsEqualTo(ClassPtr, printer.ClassPtr) != 0 ? true : false;
        }


        /// <summary>
        /// Only a nonzero handle held by an owned wrapper is passed to PrivoTecPrinterDelete.
        /// Wrappers built with isOwned false leave the native printer in place.
        /// </summary>
        protected override void OnDispose()
        {
            if (ClassPtr != IntPtr.Zero && Owned)
            {
                PrivoTecPrinterDelete(ClassPtr);
            }
        }

        public List<PrivoTecColorSpace> GetColorSpaces()
        {
            List<PrivoTecColorSpace> colorSpaces = new List<PrivoTecColorSpace>();

            IntPtr[] csRefs = null;
            UInt32 numberOfSpaces = 0;
            // Same two-call pattern as GetPrinters, except that each call returns an error code. A
            // failure on either call leaves the list empty.
            PrivoTecError errorCode = PrivoTecPrinterCopyAllColorSpaces(this.ClassPtr, csRefs, ref numberOfSpaces);
            if (errorCode == PrivoTecError.kPrivoTecErrorNoError)
            {
                csRefs = new IntPtr[numberOfSpaces];
                errorCode = PrivoTecPrinterCopyAllColorSpaces(this.ClassPtr, csRefs, ref numberOfSpaces);
                if (errorCode == PrivoTecError.kPrivoTecErrorNoError)
                {
                    for (uint i = 0; i < numberOfSpaces; i++)
                    {
                        // Unlike printers, colour spaces from this copy call are wrapped as owned.
                        colorSpaces.Add(new PrivoTecColorSpace(csRefs[i], true));
                    }
                }
            }
            return colorSpaces;
        }

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetPrinterWithName([In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string name);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetDefaultPrinter();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PrivoTecPrinterGetPrinters(IntPtr[] outPrinters, ref UInt32 numPrinters);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PrivoTecPrinterIsEqualTo(IntPtr printerRef1, IntPtr printerRef2);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PrivoTecPrinterDelete(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetDefaultColorSpace(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetCurrentColorSpace(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PrivoTecPrinterGetLicense(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecPrinterSetDefaultColorSpace(IntPtr printerRef, IntPtr csRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecPrinterSetCurrentColorSpace(IntPtr printerRef, IntPtr csRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PrivoTecPrinterGetIsPostscriptEnabled(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PrivoTecPrinterCheckLicense(IntPtr printerRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterCopyPrintSettings(IntPtr printerRef, UInt32 showDialog);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecPrinterCopyAllColorSpaces(IntPtr printerRef, IntPtr[] outSpaces, ref UInt32 numSpacesAllocated);

        /// <summary>
        /// These values are passed to the native print call unchanged, so they must match the
        /// engine's numbering.
        /// </summary>
        public enum PrivoTecScaleType
        {
            kPrivoTecScaleNone = 0,
            kPrivoTecScaleToFill = 1,
            kPrivoTecScaleToFit = 2
        }

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 PrivoTecPrinterPrintDocumentWithSettings(IntPtr printerRef, IntPtr docRef, IntPtr settingsRef,
            PrivoTecScaleType scaleType, Int32 autorotate, [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string title);

        /// <summary>
        /// A null document returns false without calling the engine. settings must be non-null
        /// because its ClassPtr is read. autoRotate is sent as 1 or 0, and a zero result from the
        /// engine means failure.
        /// </summary>
        public bool PrintDocument(PrivoTecDocument doc, PrivoTecPrinterSettings settings, PrivoTecScaleType scaleType, bool autoRotate, string title)
        {
            if (doc == null) return false;
            if (PrivoTecPrinterPrintDocumentWithSettings(this.ClassPtr, doc.ClassPtr, settings.ClassPtr, scaleType, autoRotate ? 1 : 0, title) == 0)
            {
                return false;
            }
            return true;
        }

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetName(IntPtr printerRef, IntPtr outName, UInt32 nameLenBytes);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecPrinterGetDriverName(IntPtr printerRef, IntPtr outName, UInt32 nameLenBytes);

        public PrivoTecPrinterSettings PrintSettings
        {
            get
            {
                // Passes 0 as showDialog. The copied settings are wrapped as owned, and a zero
                // handle gives null.
                IntPtr settingsRef = PrivoTecPrinterCopyPrintSettings(this.ClassPtr, 0);
                if (settingsRef != IntPtr.Zero)
                {
                    return new PrivoTecPrinterSettings(settingsRef, true);
                }
                return null;
            }
        }

        public bool IsPostScriptEnabled
        {
            get
            {
                // Any nonzero engine result reads as enabled.
                return PrivoTecPrinterGetIsPostscriptEnabled(this.ClassPtr) != 0 ? true : false;
            }
        }

        public void CheckLicense()
        {
            PrivoTecPrinterCheckLicense(this.ClassPtr);
        }

        public PrivoTecColorSpace DefaultColorSpace
        {
            get
            {
                // The handle is wrapped as not owned, so the returned object does not delete it. A
                // zero handle gives null.
                IntPtr csRef = PrivoTecPrinterGetDefaultColorSpace(this.ClassPtr);
                if (csRef != IntPtr.Zero)
                {
                    return new PrivoTecColorSpace(csRef, false);
                }
                return null;
            }
            set
            {
                // A null value leaves the default colour space unchanged without calling the
                // engine.
                if(value != null)
                {
                    PrivoTecPrinterSetDefaultColorSpace(this.ClassPtr, value.ClassPtr);
                }
            }
        }

        /// <summary>
        /// Same rules as DefaultColorSpace: a non-owned wrapper or null on get, and null ignored on
        /// set.
        /// </summary>
        public PrivoTecColorSpace CurrentColorSpace
        {
            get
            {
                IntPtr csRef = PrivoTecPrinterGetCurrentColorSpace(this.ClassPtr);
                if (csRef != IntPtr.Zero)
                {
                    return new PrivoTecColorSpace(csRef, false);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    PrivoTecPrinterSetCurrentColorSpace(this.ClassPtr, value.ClassPtr);
                }
            }
        }

        /// <summary>
        /// Returns the engine's raw licence value without interpreting it.
        /// </summary>
        public Int32 License
        {
            get
            {
                Int32 retVal = PrivoTecPrinterGetLicense(this.ClassPtr);
                return retVal;
            }
        }

        public string Name
        {
            get
            {
                // A fixed 4096-byte unmanaged buffer receives the name, and its size is passed as
                // nameLenBytes. The buffer is freed only after the string has been read from it
                // through UTF8Marshaler.
                UInt32 nameLen = 4096;
                IntPtr outName = Marshal.AllocHGlobal((int)nameLen);

                PrivoTecPrinterGetName(this.ClassPtr, outName, nameLen);
                String name = UTF8Marshaler.GetInstance("").MarshalNativeToManaged(outName) as string;

                Marshal.FreeHGlobal(outName);
                return name;
            }
        }

        public string DriverName
        {
            get
            {
                // Same buffer pattern as Name, used for the driver name.
                UInt32 nameLen = 4096;
                IntPtr outName = Marshal.AllocHGlobal((int)nameLen);

                PrivoTecPrinterGetDriverName(this.ClassPtr, outName, nameLen);
                String name = UTF8Marshaler.GetInstance("").MarshalNativeToManaged(outName) as string;

                Marshal.FreeHGlobal(outName);
                return name;
            }
        }
    }
}
