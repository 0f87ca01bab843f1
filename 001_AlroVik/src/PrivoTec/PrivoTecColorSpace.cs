/*
 * Wraps native color space handles: static factories and constructors create device, Lab or
 * ICC-profile spaces as owned wrappers, and AllColorSpaces wraps every handle the library lists.
 * Queries for model, component count, equality and description all pass ClassPtr to the native
 * side. AllColorSpaces and Description share a two-call pattern: the first call reports a required
 * size, the managed side allocates that much, and a second call fills it. An error in either call
 * gives an empty result instead of an exception. Owned handles are deleted in OnDispose, so
 * whoever receives a returned object must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PrivoTec
{
    public class PrivoTecColorSpace : PrivoTecBase
    {
        /// <summary>
        /// These numbers must stay in step with the uint the native model query returns, because
        /// the ColorSpace property casts it straight to this enum; a number outside 0 to 11 becomes
        /// an unnamed enum value rather than an error.
        /// </summary>
        public enum PrivoTecColorSpaceModel : int
        {
            kPrivoTecColorSpaceModelDeviceGray = 0,
            kPrivoTecColorSpaceModelDeviceRGB = 1,
            kPrivoTecColorSpaceModelDeviceCMYK = 2,
            kPrivoTecColorSpaceModelSeparation = 3,
            kPrivoTecColorSpaceModelDeviceN = 4,
            kPrivoTecColorSpaceModelIndexed = 5,
            kPrivoTecColorSpaceModelPattern = 6,
            kPrivoTecColorSpaceModelCalRGB = 7,
            kPrivoTecColorSpaceModelCalGray = 8,
            kPrivoTecColorSpaceModelICCBased = 9,
            kPrivoTecColorSpaceModelLab = 10,
            kPrivoTecColorSpaceModelUnknown = 11
        }

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateDeviceGray();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateDeviceRGB();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateDeviceLAB();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateDeviceCMYK();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateCIELab();

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateWithICCProfileData(byte[] data, uint byteLength);

        /// <summary>
        /// The path is converted to UTF-8 by the custom marshaler before the native call.
        /// </summary>
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorSpaceCreateWithICCProfileAtPath(
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")]
            string path);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PrivoTecColorSpaceDelete(IntPtr csRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PrivoTecColorSpaceGetNumberOfComponents(IntPtr csRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PrivoTecColorSpaceGetColorSpaceModel(IntPtr csRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern PrivoTecError PrivoTecColorSpaceGetDescription(IntPtr colorRef, IntPtr outValue, ref uint inValueLength);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern PrivoTecError PrivoTecColorSpaceCopyAllColorSpaces(
            IntPtr[] outSpaces,
            ref uint numSpacesAllocated);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PrivoTecColorSpaceIsEqualTo(IntPtr csRef1, IntPtr csRef2);

        /// <summary>
        /// Passing isOwned false marks a borrowed handle that OnDispose leaves alone.
        /// </summary>
        internal protected PrivoTecColorSpace(IntPtr csRef, bool isOwned) : base(csRef, isOwned) { }

        /// <summary>
        /// Each factory call makes a new owned wrapper, so callers must dispose every one they get.
        /// </summary>
        public static PrivoTecColorSpace DeviceGray()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceGray(), true);
        }

        public static PrivoTecColorSpace DeviceRGB()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceRGB(), true);
        }

        public static PrivoTecColorSpace DeviceLAB()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceLAB(), true);
        }

        public static PrivoTecColorSpace DeviceCMYK()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceCMYK(), true);
        }

        /// <summary>
        /// A null array throws when its Length is read, before the native call is made.
        /// </summary>
        public PrivoTecColorSpace(byte[] profileData)
            : base(PrivoTecColorSpaceCreateWithICCProfileData(profileData, (uint)profileData.Length), true)
        { }

        public PrivoTecColorSpace(string profilePath)
            : base(PrivoTecColorSpaceCreateWithICCProfileAtPath(profilePath), true)
        { }

        protected override void OnDispose()
        {
            if (ClassPtr != IntPtr.Zero && Owned)
                PrivoTecColorSpaceDelete(ClassPtr);
        }

        public static System.Collections.Generic.List<PrivoTecColorSpace> AllColorSpaces()
        {
            List<PrivoTecColorSpace> allSpaces = new List<PrivoTecColorSpace>();

            // The first call passes no array and a count of zero; the count it reports in
            // outSpaceLen sizes the array for the second call.
            IntPtr[] outSpaces = null;
            uint outSpaceLen = 0;

            PrivoTecError err = PrivoTecColorSpaceCopyAllColorSpaces(outSpaces, ref outSpaceLen);

            if (err == PrivoTecError.kPrivoTecErrorNoError)
            {
                outSpaces = new IntPtr[outSpaceLen];

                // outSpaceLen is passed by ref again, so the loop uses whatever count this second
                // call leaves in it; if it reports 5, five handles are wrapped.
                err = PrivoTecColorSpaceCopyAllColorSpaces(outSpaces, ref outSpaceLen);

                if (err == PrivoTecError.kPrivoTecErrorNoError)
                {
                    for (uint i = 0; i < outSpaceLen; i++)
                    {
                        // Each handle is wrapped as owned, so disposing the list entries deletes
                        // them; a failure in either call returns the list empty.
                        allSpaces.Add(new PrivoTecColorSpace(outSpaces[i], true));
                    }
                }
            }
            return allSpaces;
        }

        public PrivoTecColorSpaceModel ColorSpace
        {
            get
            {
                return (PrivoTecColorSpaceModel)PrivoTecColorSpaceGetColorSpaceModel(ClassPtr);
            }
        }

        public uint NumberOfComponents
        {
            get
            {
                return PrivoTecColorSpaceGetNumberOfComponents(ClassPtr);
            }
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type fails the is test and gives false.
            if (!(obj is PrivoTecColorSpace))
                return false;

            PrivoTecColorSpace cs = (PrivoTecColorSpace)obj;

            // Equality is decided by the native comparison, true only when it returns exactly 1,
            // not by comparing the handle values.
            return PrivoTecColorSpaceIsEqualTo(this.ClassPtr, cs.ClassPtr) == 1;
        }

        public string Description
        {
            get
            {
                string resultString = "";

                // This uses the same two-call sizing: a zero length and a null buffer ask for the
                // needed size in n, which then sets the allocation.
                UInt32 n = 0;
                IntPtr memPtr = IntPtr.Zero;

                PrivoTecError err = PrivoTecColorSpaceGetDescription(ClassPtr, memPtr, ref n);

                if (err == PrivoTecError.kPrivoTecErrorNoError)
                {
                    memPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)n);
                    err = PrivoTecColorSpaceGetDescription(ClassPtr, memPtr, ref n);
                    if (err == PrivoTecError.kPrivoTecErrorNoError)
                    {
                        resultString = AlraLio.Marshaler.UTF8Marshaler.GetInstance("").MarshalNativeToManaged(memPtr) as string;
                    }
                    // The buffer is freed whether or not the second call succeeds; a failure at
                    // either step returns the empty string.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(memPtr);
                }
                return resultString;
            }
        }
    }
}
