/*
 * Converts a managed string array into a pinned native array of string pointers for interop, each
 * string converted by UTF8Marshaler. The pointer array and its pin handle sit in static fields, so
 * CleanUpNativeData must follow each MarshalManagedToNative call to release the strings and the
 * pin.
 */
using System;
using System.Runtime.InteropServices;

namespace AlraLio.Marshaler
{
	public class UTF8ArrayMarshaler : ICustomMarshaler
	{	
		private static UTF8ArrayMarshaler sMarshaler;
		static GCHandle sPinnedData;
		static IntPtr[] sPinnedPointers;

		public UTF8ArrayMarshaler()
		{ 
		}

		public object MarshalNativeToManaged(IntPtr inNative)
		{ 
			return null;
		}

		public IntPtr MarshalManagedToNative(object inManaged)
		{
			
			string[] stringsIn = (string[]) inManaged;
			int count = stringsIn.Length;

			sPinnedPointers = new IntPtr[count];
			for (int i = 0; i < count; i++) 
			{
				sPinnedPointers[i] = UTF8Marshaler.GetInstance("").MarshalManagedToNative(stringsIn[i]);
			}

			// Pinning keeps the pointer array in place, so the address returned below stays valid
			// until the handle is freed.
			sPinnedData = GCHandle.Alloc(sPinnedPointers, GCHandleType.Pinned);

			return sPinnedData.AddrOfPinnedObject();
		}

		public void CleanUpNativeData(IntPtr inNative)
		{

			foreach(IntPtr s in sPinnedPointers)
			{
				UTF8Marshaler.GetInstance("").CleanUpNativeData(s);
			}
			// IsAllocated skips Free when no handle was ever allocated or it was already released.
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

		/// <summary>
		/// Lazily creates and reuses one instance; the cookie string is ignored.
		/// </summary>
		public static ICustomMarshaler GetInstance(string ignore)
		{
			if (sMarshaler == null)
			{
				sMarshaler = new UTF8ArrayMarshaler();
			}

			return sMarshaler;
		}
	}
}
