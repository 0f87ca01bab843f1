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
        /// A single shared instance and a single pinned handle serve every marshalled call.
        /// </summary>
        private static UTF8Marshaler sMarshaler;

        /// <summary>
        /// This GCHandle keeps the marhsaled c string in memory until it is repleced with the next call to MarshalManagedToNative.
        ///                  This zero byte termanted string is passes as a parameter to native code and is pinned (not moved in memory).
        /// </summary>
        private static GCHandle sPinnedData;  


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

            // NOTE: This func could be called multiple times by native code in which case the memory that was being pointed to 
            // by the previously returned value would no longer be pinned.(Or maybe it would because someone higher up decided to
            // pin it and didn't let go). Because I'm not sure I am handling this ok-ish by passing over a different float with every call.

            byte[] byteArray = Encoding.UTF8.GetBytes(string_ + '\0');
            
            // make sure this memory is not moved whilst passing it to native code
            sPinnedData = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            
            // The address stays valid only while the buffer is pinned, and a later call replaces
            // sPinnedData with a new handle.
            return sPinnedData.AddrOfPinnedObject();
        }

        public void CleanUpNativeData(System.IntPtr inNative)
        {
            // Frees whichever buffer is pinned now, whatever pointer is passed in.
            if (sPinnedData.IsAllocated == true)
            {
                sPinnedData.Free();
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
