/*
 * Wraps a native spot color palette handle and exposes its entries as lazily built
 * PrivoTecSpotColor wrappers. Both factories return null when the native create call yields a null
 * handle. cachedSpotColors holds one slot per native index, filled on first read by
 * GetSpotColorAtIndex, grown after AddSpotColor and cleared per slot by EditSpotColor. Enumeration
 * and the Find methods read through the indexer, so a search fills the cache up to the matching
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AlraLio.Marshaler;

namespace PrivoTec
{
	public class PrivoTecSpotColorPalette : PrivoTecBase, IEnumerable
	{
		private PrivoTecSpotColor[] cachedSpotColors;

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCreateWithFileAtPath([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="AlraLio.Marshaler.UTF8Marshaler")] string path);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCreateWithData(byte[] data, uint lenInBytes);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteDelete(IntPtr pRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteAddSpotColor(IntPtr pRef, IntPtr scRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteEditSpotColor(IntPtr pRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="AlraLio.Marshaler.UTF8Marshaler")] string name, double[] lab, double[] rgb);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern uint PrivoTecSpotColorPaletteGetNumberOfSpotColors(IntPtr pRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCopySpotColorAtIndex(IntPtr pRef, uint index);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteGetName(IntPtr scRef, IntPtr outName, uint byteLength);

		protected internal PrivoTecSpotColorPalette(IntPtr scRef, bool isOwned) : base(scRef, isOwned)
		{
			// The cache is sized from the count at construction; AddSpotColor grows it.
			cachedSpotColors = new PrivoTecSpotColor[NumberOfSpotColors];
		}

		public static PrivoTecSpotColorPalette PaletteWithData(byte[] data)
		{
			// A null data array throws at data.Length before the native call.
			IntPtr paletteRef = PrivoTecSpotColorPaletteCreateWithData(data, (uint)data.Length);
			if (paletteRef != IntPtr.Zero)
			{
				return new PrivoTecSpotColorPalette(paletteRef, true);
			}
			return null;
		}

		public static PrivoTecSpotColorPalette PaletteWithFileAtPath(string path)
		{
			IntPtr paletteRef = PrivoTecSpotColorPaletteCreateWithFileAtPath(path);
			if (paletteRef != IntPtr.Zero)
			{
				return new PrivoTecSpotColorPalette(paletteRef, true);
			}
			return null;
		}

		/// <summary>
		/// Borrowed handles (isOwned false) are left for their owner to free.
		/// </summary>
		protected override void OnDispose()
		{
			if (ClassPtr != IntPtr.Zero && Owned)
			{
				PrivoTecSpotColorPaletteDelete(ClassPtr);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new PrivoTecSpotColorPaletteEnumerator(this);
		}

		/// <summary>
		/// Linear search in index order; the first match wins and null means no match.
		/// </summary>
		public PrivoTecSpotColor FindSpotColorByBGR(int bgr)
		{
			foreach (PrivoTecSpotColor item in this)
			{
				if (item.BGR == bgr)
				{
					return item;
				}
			}
			return null;
		}

		public PrivoTecSpotColor FindSpotColorByRGB(int rgb)
		{
			foreach (PrivoTecSpotColor item in this)
			{
				if (item.RGB == rgb)
				{
					return item;
				}
			}
			return null;
		}

		public PrivoTecSpotColor FindSpotColorByNumber(string num)
		{
			// A null number returns null without enumerating.
			if (num != null)
			{
				foreach (PrivoTecSpotColor item in this)
				{
					if (item.Number == num)
					{
						return item;
					}
				}
			}
			return null;
		}

		public PrivoTecSpotColor this[int i] 
		{
			get {
				return GetSpotColorAtIndex((uint)i);
			}
		}

		public PrivoTecSpotColor GetSpotColorAtIndex(uint index)
		{
			// Example: the first read of index 2 copies entry 2 from native code into an owned
			// wrapper stored in slot 2; later reads return that same object. An index past the
			// cache length throws IndexOutOfRangeException.
			if (cachedSpotColors[index] != null)
			{
				return cachedSpotColors[index];
			}
			IntPtr scRef = PrivoTecSpotColorPaletteCopySpotColorAtIndex(ClassPtr, index);
			if (scRef != IntPtr.Zero)
			{
				cachedSpotColors[index] = new PrivoTecSpotColor(scRef, true);
				return cachedSpotColors[index];
			}
			return null;
		}

		public void AddSpotColor(PrivoTecSpotColor cs)
		{
			IntPtr csPtr = cs.ClassPtr;
			PrivoTecSpotColorPaletteAddSpotColor(ClassPtr, csPtr);
			// Array.Resize keeps existing wrappers and adds null slots up to the new native count,
			// e.g. going from 5 to 6 entries adds one empty slot.
			Array.Resize(ref cachedSpotColors, (int)NumberOfSpotColors);
		}

		public void EditSpotColor(string name, double[] lab, double[] rgb, uint custID)
		{
			PrivoTecSpotColorPaletteEditSpotColor(ClassPtr, name, lab, rgb);
			// Clearing the slot makes the next read build a fresh wrapper from native data; custID
			// must be a valid cache index.
			cachedSpotColors[custID] = null;
		}

		public uint NumberOfSpotColors 
		{
			get {
				// Asks native code on each call rather than using the cache length.
				return PrivoTecSpotColorPaletteGetNumberOfSpotColors(ClassPtr);
			}
		}

		public string Name
		{
			get {
				string name = "";
				// The name is read into a 1024-byte unmanaged buffer, decoded as UTF-8 and freed
				// before returning.
				IntPtr nameOut = Marshal.AllocHGlobal(1024);
				PrivoTecSpotColorPaletteGetName(ClassPtr, nameOut, 1024);
				name = (UTF8Marshaler.GetInstance("").MarshalNativeToManaged(nameOut) as string);
				Marshal.FreeHGlobal(nameOut);
				return name;
			}
		}
	}
}
