/*
 * Converts a managed string array into a native array of pointers. Each element goes through
 * UTF8Marshaler, and the resulting pointers are kept in a static array that is pinned so its
 * address can be handed out. CleanUpNativeData releases each element and then unpins that array,
 * so it works on the state left by the most recent MarshalManagedToNative call.
 */
using System;

using System.Runtime.InteropServices;

namespace AlraLio.Marshaler
{
    public class UTF8ArrayMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// The single instance returned by GetInstance, created on the first request.
        /// </summary>
        static UTF8ArrayMarshaler sMarshaler;

        static GCHandle sPinnedData;

        static IntPtr[] sPinnedPointers;

        #region ICustomMarshaler Members

        public object MarshalNativeToManaged(IntPtr inNative)
        {
            return null;
        }

        public IntPtr MarshalManagedToNative(object inManaged)
        {
            string[] stringArray = (string[])inManaged;
            int arraySize = stringArray.Length;

            sPinnedPointers = new IntPtr[arraySize];
            for (int i = 0; i < arraySize; ++i)
            {
                sPinnedPointers[i] = UTF8Marshaler.GetInstance("").MarshalManagedToNative(stringArray[i]);
            }

            sPinnedData = GCHandle.Alloc(sPinnedPointers, GCHandleType.Pinned);
            return sPinnedData.AddrOfPinnedObject();
        }

        public void CleanUpNativeData(IntPtr inNative)
        {

            // Walks the pointers stored by the last MarshalManagedToNative rather than inNative.
            // Each element is released before the pinned handle is freed.
            foreach (IntPtr pinnedPointer in sPinnedPointers)
            {
                UTF8Marshaler.GetInstance("").CleanUpNativeData(pinnedPointer);
            }

            if (sPinnedData.IsAllocated)
            {
                sPinnedData.Free();
            }
        }

        public void CleanUpManagedData(object inManaged)
        {
        }

        public int GetNativeDataSize()
        {
            return IntPtr.Size;
        }

        public static ICustomMarshaler GetInstance(string ignore)
        {
            if (sMarshaler == null)
            {
                sMarshaler = new UTF8ArrayMarshaler();
            }
            return sMarshaler;
        }

        #endregion
    }
}
