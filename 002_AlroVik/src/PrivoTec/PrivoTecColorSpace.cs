using System;
using System.Collections.Generic;
using AlraLio.Marshaler;
using System.Runtime.InteropServices;

namespace PrivoTec
{
    /// <summary>
    /// Managed wrapper over a native color space handle; ownership passed to the base decides
    /// whether OnDispose deletes it.
    /// </summary>
    public class PrivoTecColorSpace : PrivoTecBase
    {
        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateDeviceGray", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateDeviceGray();

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateDeviceRGB", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateDeviceRGB();

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateDeviceLAB", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateDeviceLAB();

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateDeviceCMYK", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateDeviceCMYK();

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateCIELab", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateCIELab();

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateWithICCProfileData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateWithICCProfileData(byte[] data, uint byteLength);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCreateWithICCProfileAtPath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PrivoTecColorSpaceCreateWithICCProfileAtPath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))][In] String path);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceDelete", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PrivoTecColorSpaceDelete(IntPtr csRef);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceGetNumberOfComponents", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PrivoTecColorSpaceGetNumberOfComponents(IntPtr csRef);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceGetColorSpaceModel", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint PrivoTecColorSpaceGetColorSpaceModel(IntPtr csRef);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceGetDescription", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecColorSpaceGetDescription(IntPtr colorRef, IntPtr outValue, ref uint inValueLength);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceCopyAllColorSpaces", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrivoTecError PrivoTecColorSpaceCopyAllColorSpaces(IntPtr[] outSpaces, ref uint numSpacesAllocated);

        /// <exclude/>
        [DllImport("PrivoTec.dll", EntryPoint = "PrivoTecColorSpaceIsEqualTo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PrivoTecColorSpaceIsEqualTo(IntPtr csRef1, IntPtr csRef2);

        /// <exclude/>
        protected internal PrivoTecColorSpace(IntPtr csRef, bool isOwned)
            : base(csRef, isOwned)
        { }

        /// <summary>
        ///  Predefined for gray color space.
        /// </summary>
        public static PrivoTecColorSpace DeviceGray()
        {
            // Each call creates a new native space owned by the returned object, so every instance
            // must be disposed separately.
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceGray(), true);
        }

        /// <summary>
        ///  Predefined for RGB color space.
        /// </summary>
        public static PrivoTecColorSpace DeviceRGB()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceRGB(), true);
        }

        /// <summary>
        ///  Predefined for LAB color space.
        /// </summary>
        public static PrivoTecColorSpace DeviceLAB()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceLAB(), true);
        }

        /// <summary>
        ///  Predefined for CMYK color space.
        /// </summary>
        public static PrivoTecColorSpace DeviceCMYK()
        {
            return new PrivoTecColorSpace(PrivoTecColorSpaceCreateDeviceCMYK(), true);
        }

        //CreateCIELab is currently not called. It has no public wrappers.

        /// <summary>
        ///  Create an ICC profile.
        /// </summary>
        public PrivoTecColorSpace(byte[] profileData)
            : base(PrivoTecColorSpaceCreateWithICCProfileData(profileData, (uint)(profileData.Length)), true)
        { }

        /// <summary>
        ///  Create an ICC profile.
        /// </summary>
        public PrivoTecColorSpace(String profilePath)
            : base(PrivoTecColorSpaceCreateWithICCProfileAtPath(profilePath), true)
        { }

        /// <summary>
        /// Releases the native color space when this object owns it.
        /// </summary>
        protected override void OnDispose()
        {
            // Only owned, non-null handles are deleted; wrappers created with isOwned false leave
            // the native object to whoever holds it.
            if (ClassPtr != System.IntPtr.Zero && Owned)
            {
                PrivoTecColorSpaceDelete(ClassPtr);
            }
        }

        /// <summary>
        /// The underlying color space can return a list of all available color spaces.
        /// </summary>
        /// <returns></returns>
        public static List<PrivoTecColorSpace> AllColorSpaces()
        {
            List<PrivoTecColorSpace> spaces = new List<PrivoTecColorSpace>();
            IntPtr[] outList = null;
            uint length = 0; // only want length when its out.
            // Two-call protocol: a null array with length 0 asks the native side only for the
            // count, returned through length.
            var error = PrivoTecColorSpaceCopyAllColorSpaces(outList, ref length);

            if (error == PrivoTecError.kPrivoTecErrorNoError)
            {
                // The second call fills this array; length may come back smaller than the first
                // count, so the loop uses the returned value.
                outList = new IntPtr[length];
                error = PrivoTecColorSpaceCopyAllColorSpaces(outList, ref length);
                if (error == PrivoTecError.kPrivoTecErrorNoError)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // Each returned handle is wrapped as owned, so disposing the wrapper
                        // deletes that native space; the list's caller is responsible for
                        // disposing every entry.
                        spaces.Add(new PrivoTecColorSpace(outList[i], true));
                    }
                }
            }
            // On any error the list is empty rather than null, and handles already copied by a
            // failed second call are not wrapped.
            return spaces;
        }
        /// <summary>
        /// This gets the color space model for this object.
        /// </summary>
        public PrivoTecColorSpaceModel ColorSpace
        {
            get
            {
                // The native model number is cast straight to the enum, so its order must match
                // the native numbering, counting up from DeviceGray at 0.
                return (PrivoTecColorSpaceModel)PrivoTecColorSpaceGetColorSpaceModel(ClassPtr);
            }
        }

        /// <summary>
        /// Returns the number of color components used to specify a color in this color space. This value may depend on the input parameters supplied to the color space constructor; for example, it will always be 4 for a CMYK color space.
        /// Note that a seperation color space always has just one component, even if that component can represent a tint in any number of real-world colorants.
        /// </summary>
        public uint NumberOfComponents
        {
            get
            {
                // For example 4 for CMYK and 1 for a separation space.
                return PrivoTecColorSpaceGetNumberOfComponents(ClassPtr);
            }
        }

        // this is explicitly kept generic.
        /// <exclude/>
        public override bool Equals(object obj)
        {

            PrivoTecColorSpace objColorSpace = obj as PrivoTecColorSpace;
            if (objColorSpace == null)
                return false;

            // Equality is decided natively from the two handles, so two distinct wrappers of
            // equivalent spaces compare equal. GetHashCode is not overridden, so such instances
            // should not be relied on as dictionary keys.
            return (PrivoTecColorSpaceIsEqualTo(this.ClassPtr, objColorSpace.ClassPtr) == 1);
        }

        /// <summary>
        ///  Description of the color space, mainly used for debugging.
        /// </summary>
        public String Description
        {
            get
            {
                String outString = "";
                uint size = 0;
                IntPtr outPtr = IntPtr.Zero;
                // Same size-query pattern as AllColorSpaces: a zero pointer with size 0 returns
                // the required buffer size in bytes.
                var error = PrivoTecColorSpaceGetDescription(ClassPtr, outPtr, ref size);
                if (error == PrivoTecError.kPrivoTecErrorNoError)
                {
                    // Size comes from the native side; the cast to int assumes it fits, so a value
                    // above int.MaxValue would go negative here.
                    outPtr = Marshal.AllocHGlobal((int)size);
                    error = PrivoTecColorSpaceGetDescription(ClassPtr, outPtr, ref size);
                    if (error == PrivoTecError.kPrivoTecErrorNoError)
                    {
                        // The buffer holds UTF-8 text and is decoded before it is freed; the
                        // string returned is a managed copy.
                        outString = UTF8Marshaler.GetInstance("").MarshalNativeToManaged(outPtr) as String;
                    }
                    // Freed whether or not the second call succeeded, so the buffer never outlives
                    // this getter.
                    Marshal.FreeHGlobal(outPtr);
                }
                // Empty string, not null, when either native call fails.
                return outString;
            }
        }

        /// <exclude/>
        public enum PrivoTecColorSpaceModel
        {
            kPrivoTecColorSpaceModelDeviceGray = 0,
            kPrivoTecColorSpaceModelDeviceRGB,
            kPrivoTecColorSpaceModelDeviceCMYK,
            kPrivoTecColorSpaceModelSeparation,
            kPrivoTecColorSpaceModelDeviceN,
            kPrivoTecColorSpaceModelIndexed,
            kPrivoTecColorSpaceModelPattern,
            kPrivoTecColorSpaceModelCalRGB,
            kPrivoTecColorSpaceModelCalGray,
            kPrivoTecColorSpaceModelICCBased,
            kPrivoTecColorSpaceModelLab,
            /// <summary>
            /// Keep this last; inserting members above it shifts every following value and breaks
            /// the cast in ColorSpace.
            /// </summary>
            kPrivoTecColorSpaceModelUnknown
        };

    }
}
