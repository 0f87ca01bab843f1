/*
 * Wraps a native color handle from PrivoTec.dll so managed code can build colors from a component
 * array or from Gray, RGB or CMYK values, and read back their color space, components and text
 * form. Each public constructor hands the handle from its native create call to the base class
 * marked as owned. OnDispose deletes that handle only when it is owned and non-zero. Every getter
 * reads through ClassPtr, so the object must not be used after disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivoTec
{
    public class PrivoTecColor : PrivoTecBase
    {
        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorCreate(double[] components, uint componentCount, IntPtr colorSpaceRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorCreateDeviceGray(double gray);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorCreateDeviceRGB(double red, double green, double blue);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorCreateDeviceCMYK(double cyan, double magenta, double yellow, double key);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PrivoTecColorDelete(IntPtr colorRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PrivoTecColorCopyColorSpace(IntPtr colorRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PrivoTecColorGetNumberOfComponents(IntPtr colorRef);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PrivoTecColorGetComponents(IntPtr colorRef, double[] outComponents);

        [DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PrivoTecColorGetStringValue(IntPtr colorRef, IntPtr outValue, uint inValueLength);

        /// <summary>
        /// Lets library code wrap a handle it got elsewhere; passing isOwned false keeps OnDispose
        /// from deleting a handle that another object frees.
        /// </summary>
        internal protected PrivoTecColor(IntPtr colorRef, bool isOwned) : base(colorRef, isOwned) { }

        /// <summary>
        /// The array length is sent as the component count, so a null array or null color space
        /// throws in managed code before the native call is made.
        /// </summary>
        public PrivoTecColor(double[] components, PrivoTecColorSpace colorSpace)
            : base(PrivoTecColorCreate(components, (uint)components.Length, colorSpace.ClassPtr), true)
        { }

        public PrivoTecColor(double gray)
            : base(PrivoTecColorCreateDeviceGray(gray), true)
        { }

        public PrivoTecColor(double red, double green, double blue)
            : base(PrivoTecColorCreateDeviceRGB(red, green, blue), true)
        { }

        public PrivoTecColor(double cyan, double magenta, double yellow, double key)
            : base(PrivoTecColorCreateDeviceCMYK(cyan, magenta, yellow, key), true)
        { }

        protected override void OnDispose()
        {
            if (ClassPtr != IntPtr.Zero && Owned)
                PrivoTecColorDelete(ClassPtr);
        }

        public PrivoTecColorSpace ColorSpace
        {
            get
            {
                // The returned space is a new copy wrapped as owned, so each read of this property
                // yields an object the caller must dispose.
                IntPtr refc = PrivoTecColorCopyColorSpace(ClassPtr);
                PrivoTecColorSpace cs = new PrivoTecColorSpace(refc, true);
                return cs;
            }
        }

        public uint NumberOfComponents
        {
            get
            {
                return PrivoTecColorGetNumberOfComponents(ClassPtr);
            }
        }

        public double[] components
        {
            get
            {
                // The count is read first so the array matches what the native call fills; if it
                // reports 4, a four-element array is passed.
                UInt32 n = NumberOfComponents;
                double[] c = new double[n];
                PrivoTecColorGetComponents(ClassPtr, c);
                return c;
            }
        }

        public string Description
        {
            get
            {
                // A fixed 1024-byte native buffer is passed with its size, the text in it is
                // decoded as UTF-8, and the buffer is freed before the string is returned.
                UInt32 n = 1024;
                IntPtr memPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)n);
                PrivoTecColorGetStringValue(ClassPtr, memPtr, n);
                string resultString = AlraLio.Marshaler.UTF8Marshaler.GetInstance("").MarshalNativeToManaged(memPtr) as string;
                System.Runtime.InteropServices.Marshal.FreeHGlobal(memPtr);
                return resultString;
            }
        }
    }
}
