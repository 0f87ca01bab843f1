/*
 * Wraps a native spot colour palette handle through P/Invoke calls into PrivoTec.dll. The two
 * factory methods build a palette from a byte buffer or a file path and return null when the
 * native side gives back a zero handle. Colours are read by index through a cache of managed
 * wrappers sized from the native count, and the Find methods walk the palette through its
 * enumerator, returning the first match or null. Disposing deletes the native palette only when
 * this wrapper owns it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AlraLio.Marshaler;

namespace PrivoTec
{
	public class PrivoTecSpotColorPalette : PrivoTecBase, IEnumerable
	{
		private PrivoTecSpotColor[] cachedSpotColors;

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCreateWithFileAtPath([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string path);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCreateWithData(byte[] data, UInt32 lenInBytes);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteDelete(IntPtr pRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteAddSpotColor(IntPtr pRef, IntPtr scRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteEditSpotColor(IntPtr pRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string name, double[] lab, double[] rgb);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 PrivoTecSpotColorPaletteGetNumberOfSpotColors(IntPtr pRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecSpotColorPaletteCopySpotColorAtIndex(IntPtr pRef, UInt32 index);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecSpotColorPaletteGetName(IntPtr scRef, IntPtr outName, UInt32 byteLength);

		protected internal PrivoTecSpotColorPalette(IntPtr scRef, bool isOwned) : base(scRef, isOwned)
		{
			// The cache length is set here from the native count; AddSpotColor grows it.
			this.cachedSpotColors = new PrivoTecSpotColor[this.NumberOfSpotColors];
		}

		public static PrivoTecSpotColorPalette PaletteWithData(byte[] data)
		{
			IntPtr scr = PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteCreateWithData(data, (uint)data.Length);
			if (scr != IntPtr.Zero)
			{
				PrivoTecSpotColorPalette scp = new PrivoTecSpotColorPalette(scr, true);
				return scp;
			}
			return null;
		}

		public static PrivoTecSpotColorPalette PaletteWithFileAtPath(string path)
		{
			IntPtr scr = PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteCreateWithFileAtPath(path);
			if (scr != IntPtr.Zero)
			{
				PrivoTecSpotColorPalette scp = new PrivoTecSpotColorPalette(scr, true);
				return scp;
			}
			return null;
		}

		/// <summary>
		/// Palettes from the factory methods are created as owned, so they are deleted here; a
		/// handle that is not owned is not deleted.
		/// </summary>
		protected override void OnDispose()
		{
			if (this.ClassPtr != IntPtr.Zero && this.Owned)
			{
				PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteDelete(this.ClassPtr);
			}
			return;
		}

		public IEnumerator GetEnumerator()
		{
			return new PrivoTecSpotColorPaletteEnumerator(this);
		}

		public PrivoTecSpotColor FindSpotColorByBGR(int bgr)
		{
			foreach (PrivoTecSpotColor spotColor in this)
			{
				if (spotColor.BGR == bgr)
					return spotColor;
			}
			return null;
		}

		public PrivoTecSpotColor FindSpotColorByRGB(int rgb)
		{
			foreach (PrivoTecSpotColor spotColor in this)
			{
				if (spotColor.RGB == rgb)
					return spotColor;
			}
			return null;
		}

		/// <summary>
		/// A null number returns null without enumerating; matching uses string equality on the
		/// number.
		/// </summary>
		public PrivoTecSpotColor FindSpotColorByNumber(string num)
		{
			if (num != null)
			{
				foreach (PrivoTecSpotColor spotColor in this)
				{
					if (spotColor.Number == num)
						return spotColor;
				}
			}
			return null;
		}

		/// <summary>
		/// A negative index wraps on the uint cast, for example -1 becomes 4294967295, which lies
		/// outside the cache array, so the lookup throws.
		/// </summary>
		public PrivoTecSpotColor this[int i]
		{
			get
			{
				return this.GetSpotColorAtIndex((uint)i);
			}
		} 

		/// <summary>
		/// A cached wrapper is returned as the same object each time. On a miss the native side
		/// hands back a copy that the new wrapper owns; a zero handle returns null and caches
		/// nothing, so the next call asks the native side again.
		/// </summary>
		public PrivoTecSpotColor GetSpotColorAtIndex(UInt32 index)
		{
			if (this.cachedSpotColors[index] != null)
			{
				return this.cachedSpotColors[index];
			}
			IntPtr scr = PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteCopySpotColorAtIndex(this.ClassPtr, index);
			if (scr != IntPtr.Zero)
			{
				this.cachedSpotColors[index] = new PrivoTecSpotColor(scr, true);
				return this.cachedSpotColors[index];
			}
			return null;
		}

		public void AddSpotColor(PrivoTecSpotColor cs)
		{
			IntPtr scr = cs.ClassPtr;
			PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteAddSpotColor(this.ClassPtr, scr);
			// The cache grows with the native count, so the new colour is reachable through it.
			Array.Resize(ref this.cachedSpotColors, (int)this.NumberOfSpotColors);
		}

		/// <summary>
		/// Only the slot at custID is emptied, so its next read fetches a fresh copy; custID must
		/// be below the cache length or the assignment throws.
		/// </summary>
		public void EditSpotColor(string name, double[] lab, double[] rgb, uint custID)
		{
			PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteEditSpotColor(this.ClassPtr, name, lab, rgb);
			cachedSpotColors[custID] = null;
		}

		/// <summary>
		/// Asks the native palette on every read; the value is not cached.
		/// </summary>
		public UInt32 NumberOfSpotColors
		{
			get
			{
				return PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteGetNumberOfSpotColors(this.ClassPtr);
			}
		}

		/// <summary>
		/// The name is read into a 1024-byte unmanaged buffer, decoded as UTF-8, and the buffer is
		/// freed before returning.
		/// </summary>
		public string Name
		{
			get
			{
				string ret = "";
				IntPtr tempStr = System.Runtime.InteropServices.Marshal.AllocHGlobal(1024);
				PrivoTecSpotColorPalette.PrivoTecSpotColorPaletteGetName(this.ClassPtr, tempStr, 1024);
				ret = UTF8Marshaler.GetInstance("").MarshalNativeToManaged(tempStr) as string;
				System.Runtime.InteropServices.Marshal.FreeHGlobal(tempStr);
				return ret;
			}
		}
	}

}
