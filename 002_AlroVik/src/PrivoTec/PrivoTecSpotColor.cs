using System;
using System.Runtime.InteropServices;
using AlraLio.Marshaler;
using System.Windows.Media;

namespace PrivoTec
{
    /// <summary>
    /// Spot color object. 
    /// </summary>
    public class PrivoTecSpotColor : PrivoTecBase
    {

        #region Native Method Declarations

        /// <summary>
        /// The name is passed as UTF-8 through the custom marshaler; the native library returns an
        /// owned handle or zero.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecSpotColorCreate([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] String name, IntPtr labColorRef, IntPtr rgbRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PrivoTecSpotColorDelete(IntPtr scRef);
        
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecSpotColorCopyLabColor(IntPtr scRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecSpotColorCopyDeviceRGBColor(IntPtr scRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecSpotColorGetName(IntPtr scRef, IntPtr outName, ref uint byteLength);

        #endregion

        #region Constructors

        /// <summary>
        /// Caches the display colors and the parsed name parts once, so the property getters never
        /// call back into native code.
        /// </summary>
        private void Init()
        {
            // create DeviceRGB and calculate GDI+ color
            deviceRGBCoordinates = this.DeviceRGBColor.components;
            // Each component is in 0..1 and scaled to 0..255, then packed blue-high for Office.
            // For example (1.0, 0.5, 0.0) gives R=255, G=127, B=0, so BGR = 0*65536 + 127*256 +
            // 255 = 32767 and RGB = 255*65536 + 127*256 + 0 = 16744192.
            bgr = (int)(deviceRGBCoordinates[2] * 255) * 65536 + (int)(deviceRGBCoordinates[1] * 255) * 256 + (int)(deviceRGBCoordinates[0] * 255);
            rgb = (int)(deviceRGBCoordinates[0] * 255) * 65536 + (int)(deviceRGBCoordinates[1] * 255) * 256 + (int)(deviceRGBCoordinates[2] * 255);
            Color displayColor = Color.FromRgb((byte)(deviceRGBCoordinates[0] * 255), (byte)(deviceRGBCoordinates[1] * 255), (byte)(deviceRGBCoordinates[2] * 255));
            mediaBrush = new SolidColorBrush(displayColor);

            // Bug 16781 - Split full name and reduce layers of heirarchy.
            fullName = this.InternalFullName;
            // The first space-separated token is the company and the rest joined by single spaces
            // is the name; a full name with no spaces leaves name null.
            String[] nameTokens = fullName.Split(' ');
            company = nameTokens[0];
            for (int i = 1; i < nameTokens.Length; i++)
            {
                name += nameTokens[i];
                if (i != nameTokens.Length - 1)
                {
                    name += " ";
                }
            }

            // Assemble the five-digit number.
            // Bug 16781 - custom colors will return 99999
            if (company.Contains("Custom"))
            {
                number = "99999";
            }
            else
            {
                // The number is made from the middle tokens, leaving out the first and the last.
                // For "A 123 C" it is "123"; with fewer than three tokens it stays null.
                for (int i = 1; i < nameTokens.Length-1; i++)
                {
                    number += nameTokens[i];
                    if (i != nameTokens.Length - 2)
                    {
                        number += " ";
                    }
                }
            }
        }
        /// <summary>
        /// Internal use. Constructor for wrapping existing native object and controlling ownership.
        /// Exposes a public constructor to create a spot color from an existing pointer, but marked
        /// as internal so not available with SDK.
        /// </summary>
        /// <param name="scRef">pointer to existing native object</param>
        /// <param name="isOwned">true if Dispose() gets memory ownership of native object, false if not</param>
        protected internal PrivoTecSpotColor(IntPtr scRef, bool isOwned)
            : base(scRef, isOwned)
        {
            // Bug 16781 - load name, brush color information.
            Init();
        }

        /// <summary>
        /// internal use. Constructor to create a PrivoTecSpotColor from a name, a Lab component, and a DeviceRGB component.
        /// </summary>
        /// <param name="inName">PrivoTecColor name</param>
        /// <param name="labColor">PrivoTecColor containing Lab value</param>
        /// <param name="deviceRGBColor">PrivoTecColor containing DeviceRGB DisplayColor value</param>
        protected internal PrivoTecSpotColor(String inName, PrivoTecColor labColor, PrivoTecColor deviceRGBColor)
            : base(PrivoTecSpotColorCreate(inName, labColor.ClassPtr, deviceRGBColor.ClassPtr), true)
        {
            // Bug 16781 - load name, brush color information.
            Init();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        protected override void OnDispose()
        {
            // Only an owned, non-zero handle is released, so wrappers over borrowed native objects
            // never free memory they do not own.
            if (ClassPtr != IntPtr.Zero && Owned)
            {
                PrivoTecSpotColorDelete(ClassPtr);
            }
        }

        #endregion

        #region Method Implementation

        /// <summary>
        /// Get full name of spot color
        /// </summary>
        public String FullName
        {
            get { return fullName; }
        }

        /// <summary>
        /// Get name
        /// </summary>
        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// Get company
        /// </summary>
        public String Company
        {
            get { return company; }
        }

        /// <summary>
        /// Get number
        /// </summary>
        public String Number
        {
            get { return number; }
        }


        /// <summary>
        /// Get SolidColorBrush
        /// </summary>
        public SolidColorBrush MediaBrush
        {
            get { return mediaBrush; }
        }

        
        /// <summary>
        /// Get BGR
        /// </summary>
        public int BGR
        {
            get { return bgr; }
        }

        /// <summary>
        /// Get RGB
        /// </summary>
        public int RGB
        {
            get { return rgb; }
        }

        /// <summary>
        /// Get copy of Lab color.
        /// </summary>
        public PrivoTecColor LabColor
        {
            get
            {
                // The native side returns a new copy, and wrapping it as owned makes Dispose of
                // the returned object free that copy.
                IntPtr colorRef = PrivoTecSpotColorCopyLabColor(ClassPtr);
                if (colorRef != IntPtr.Zero)
                {
                    return new PrivoTecColor(colorRef, true);
                }
                return null;
            }
        }

        /// <summary>
        /// Get copy of DeviceRGB color.
        /// </summary>
        public PrivoTecColor DeviceRGBColor
        {
            get
            {
                IntPtr colorRef = PrivoTecSpotColorCopyDeviceRGBColor(ClassPtr);
                if (colorRef != IntPtr.Zero)
                {
                    return new PrivoTecColor(colorRef, true);
                }
                return null;
            }
        }

        private String InternalFullName
        {
            get
            {
                String result = "";
                // Determine size of buffer (including space for nul-byte)
                UInt32 length = 0;
                IntPtr outPtr = IntPtr.Zero;
                // The first call, with a null buffer, only reports the required byte length
                // including the terminator; the second fills a buffer of exactly that size.
                PrivoTecError err = PrivoTecSpotColorGetName(ClassPtr, outPtr, ref length);
                if (err == PrivoTecError.kPrivoTecErrorNoError)
                {
                    // allocate buffer space
                    outPtr = Marshal.AllocHGlobal((int)length);
                    err = PrivoTecSpotColorGetName(ClassPtr, outPtr, ref length);
                    if (err == PrivoTecError.kPrivoTecErrorNoError)
                    {
                        result = UTF8Marshaler.GetInstance("").MarshalNativeToManaged(outPtr) as String;
                    }
                    // The buffer is freed whether or not the second call succeeds; on any error
                    // the result is an empty string, not null.
                    Marshal.FreeHGlobal(outPtr);
                    return result;
                }
                return result;
            }
        }

        #endregion
        #region Instance Data
        private SolidColorBrush mediaBrush;
        private double[] deviceRGBCoordinates;
        int bgr;
        int rgb;
        string fullName;
        string name;
        string company;
        string number;
        #endregion
    }
}
