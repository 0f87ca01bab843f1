using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace AlraLio.Marshaler
{
    /// <summary>
    /// This class is used to allow UTF8Strings to be passed between native and managed code.
    /// C# by default will try and convert strings into ANSI format when passing them to native functions
    /// and this will corrupt UTF8 strings when passed back to .Net code.
    /// </summary>
    internal class UTF8Marshaler : ICustomMarshaler
    {
        /// <summary>
        /// A single shared instance serves every marshalled call.
        /// </summary>
        private static UTF8Marshaler sMarshaler;

        /// <summary>
        /// These GCHandles keep the marshaled c strings pinned (not moved in memory) by address
        /// until CleanUpNativeData is given that address.
        /// </summary>
        private static Dictionary<System.IntPtr, GCHandle> sPinnedData = new Dictionary<System.IntPtr, GCHandle>();


        [DllImport("msvcrt.dll", EntryPoint = "strlen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int strlen(System.IntPtr inStr);

        /// <summary>
        /// Native strings are read up to the first zero byte, so an embedded zero cuts the text
        /// short. A null pointer gives a null string.
        /// </summary>
        public object MarshalNativeToManaged(System.IntPtr inNative)
        {
            if (inNative == System.IntPtr.Zero)
            {
                return null;
            }

            // strlen counts bytes, not characters; for "é" it returns 2 and both bytes are decoded
            // together as UTF-8.
            int byteArrayLen = strlen(inNative);
            byte[] byteArray = new byte[byteArrayLen];
            Marshal.Copy(inNative, byteArray, 0, byteArrayLen);

            return System.Text.Encoding.UTF8.GetString(byteArray);
        }

        /// <summary>
        /// Appending '\0' before encoding gives native code a zero-terminated buffer; "ab" becomes
        /// the bytes 61 62 00.
        /// </summary>
        public System.IntPtr MarshalManagedToNative(object inManaged)
        {
            string string_ = (string)inManaged;

            byte[] byteArray = Encoding.UTF8.GetBytes(string_ + '\0');
            
            // make sure this memory is not moved whilst passing it to native code
            GCHandle pinned = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            
            // The address stays valid while the buffer is pinned, until its own cleanup.
            System.IntPtr address = pinned.AddrOfPinnedObject();
            lock (sPinnedData)
            {
                sPinnedData[address] = pinned;
            }
            return address;
        }

        public void CleanUpNativeData(System.IntPtr inNative)
        {
            // Frees the buffer pinned at this address; any other pointer is left alone.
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

        public void CleanUpManagedData(object inManaged)
        {
        }

        public int GetNativeDataSize()
        {
            // The native value is a single pointer.
            return System.IntPtr.Size;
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
