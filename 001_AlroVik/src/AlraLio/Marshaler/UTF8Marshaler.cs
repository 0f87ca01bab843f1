using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace AlraLio.Marshaler
{
    /// <summary>
    /// Marshals strings as null-terminated UTF-8.
    /// </summary>
    internal class UTF8Marshaler : ICustomMarshaler        
    {
        private static UTF8Marshaler sMarshaler;
        /// <summary>
        /// Each pinned buffer by its address, so several strings can be in flight at once and
        /// CleanUpNativeData frees the one it is given.
        /// </summary>
        private static Dictionary<IntPtr, GCHandle> sPinnedData = new Dictionary<IntPtr, GCHandle>();

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int strlen(IntPtr inStr);

        public Object MarshalNativeToManaged(IntPtr inNative)
        {
            if (inNative == IntPtr.Zero)
            {
                return null;
            }

            // Reads bytes up to the first zero byte. For "é" (bytes C3 A9 00) size is 2, so the
            // terminator is not copied.
            int size = strlen(inNative);
            byte[] inBytes = new byte[size];

            Marshal.Copy(inNative, inBytes, 0, size);

            return Encoding.UTF8.GetString(inBytes);
        }

        public IntPtr MarshalManagedToNative(Object inManaged)
        {
            String inString = (String)inManaged;

            // Turn the input data into a UTF 8 string with \0 terminator
            byte[] inBytes = Encoding.UTF8.GetBytes(inString + "\0");

            // Pin the data so the GC cannot move it
            GCHandle pinned = GCHandle.Alloc(inBytes, GCHandleType.Pinned);

            // Get a pointer to it
            IntPtr outNative = pinned.AddrOfPinnedObject();
            lock (sPinnedData)
            {
                sPinnedData[outNative] = pinned;
            }

            return outNative;
        }

        public void CleanUpNativeData(IntPtr inNative)
        {
            GCHandle pinned;
            lock (sPinnedData)
            {
                if (sPinnedData.TryGetValue(inNative, out pinned))
                {
                    sPinnedData.Remove(inNative);
                    pinned.Free();
                }
            }
        }

        public void CleanUpManagedData(Object inManaged)
        {
            // We're using a static marshaler object, don't clean it up.
        }

        /// <summary>
        /// Native data is passed as a single pointer.
        /// </summary>
        public int GetNativeDataSize()
        {
            return IntPtr.Size;
        }

        public static ICustomMarshaler GetInstance(string ignore)
        {
            if (sMarshaler == null)
            {
                sMarshaler = new UTF8Marshaler();
            }

            return sMarshaler;
        }
    }
}
