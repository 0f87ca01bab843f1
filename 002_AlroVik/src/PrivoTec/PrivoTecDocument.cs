/*
 * Wraps a native document handle from PrivoTec.dll: documents are opened from PDF bytes or a file
 * path, converted into new documents in another color space, searched for their colors and page
 * boxes, and written out as PDF or EPS. Each public method passes the wrapper's ClassPtr,
 * inherited with its ownership flag from PrivoTecBase, to one native function. Conversions give
 * the native side a progress callback that maps the caller's bool to 1 or 0, and wrap the returned
 * handle in a new owned document. Color extraction and PDF export call native code twice, first to
 * learn a size and then to fill a buffer of that size.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace PrivoTec
{
	public class PrivoTecDocument : PrivoTecBase
	{
		/// <summary>
		/// Values go to native code by position, so PDF is 0 and EPS is 1; reordering the members
		/// changes what gets written.
		/// </summary>
		public enum PrivoTecDocumentFileType
		{
			kPrivoTecDocumentFileTypePDF,
			kPrivoTecDocumentFileTypeEPS,
		}

		/// <summary>
		/// Also passed by number, from 0 for the media box to 4 for the art box.
		/// </summary>
		public enum PrivoTecDocumentBox
		{
			kPrivoTecDocumentMediaBox,
			kPrivoTecDocumentCropBox,
			kPrivoTecDocumentBleedBox,
			kPrivoTecDocumentTrimBox,
			kPrivoTecDocumentArtBox,
		}

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateWithData(byte[] data, uint byteLength);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateWithFileAtPath([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="AlraLio.Marshaler.UTF8Marshaler")] string path);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecDocumentDelete(IntPtr csRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecDocumentAddSeparationLookupSpotColorPalette(IntPtr docRef, IntPtr spotColorPaletteRef);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingToColorSpaceWithProfileAtPath(IntPtr docRef, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string profilePath, IntPtr userInfo, PrivoTecDocumentConversionDelegate callback);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingToColorSpace(IntPtr docRef, IntPtr colorSPaceRef, IntPtr userInfo, PrivoTecDocumentConversionDelegate callback);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingSpotColorsToDeviceRGBEquivalents(IntPtr docRef, IntPtr userInfo, PrivoTecDocumentConversionDelegate callback);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentExtractDocumentColors(IntPtr docRef, IntPtr[] extractedColorArrayRef, ref uint numberOfColors);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentWriteToFileAtPath(IntPtr docRef, PrivoTecDocumentFileType type, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="AlraLio.Marshaler.UTF8Marshaler")] string path);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentCopyPDFData(IntPtr docRef, byte[] data, ref uint lengthInBytes);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentGetBox(IntPtr docRef, PrivoTecDocumentBox boxType, ref PrivoTecRect box);

		/// <summary>
		/// Wraps an existing handle; isOwned decides whether OnDispose deletes it, and it is false
		/// for handles borrowed from elsewhere.
		/// </summary>
		protected internal PrivoTecDocument(IntPtr docRef, bool isOwned)
			: base(docRef, isOwned)
		{
			Log("PrivoTecDocument(IntPtr docRef, bool isOwned)");
		}

		/// <summary>
		/// A null array throws when its Length is read, before native code runs; the new handle is
		/// owned by this wrapper.
		/// </summary>
		public PrivoTecDocument(byte[] pdfData)
			: base(PrivoTecDocumentCreateWithData(pdfData, (uint)pdfData.Length), true)
		{
			Log("PrivoTecDocument(byte[] pdfData)");
		}

		/// <summary>
		/// The path is marshaled as UTF-8 by the named custom marshaler.
		/// </summary>
		public PrivoTecDocument(string documentPath)
			: base(PrivoTecDocumentCreateWithFileAtPath(documentPath), true)
		{
			Log("PrivoTecDocument(string documentPath))");
		}

		protected override void OnDispose()
		{
			// Only non-zero handles owned by this wrapper are deleted, so borrowed handles and
			// failed creations are left alone.
			if (ClassPtr != IntPtr.Zero && Owned) 
			{
				Log("PrivoTecDocument.OnDispose()");
				PrivoTecDocumentDelete(ClassPtr);
			}
		}

		public void AddSeparationLookupSpotColorPalette(PrivoTecSpotColorPalette spotColorPalette)
		{
			Log("PrivoTecDocument.AddSeparationLookupSpotColorPalette()");
			PrivoTecDocumentAddSeparationLookupSpotColorPalette(ClassPtr, spotColorPalette.ClassPtr);
		}

		/// <summary>
		/// Palettes are added one at a time in list order; a null list throws from the foreach.
		/// </summary>
		public void AddSeparationLookupSpotColorPalettes(List<PrivoTecSpotColorPalette> spotColorPalettes)
		{
			Log("PrivoTecDocument.AddSeparationLookupSpotColorPalettes()");
			foreach (var spotColorPalette in spotColorPalettes)
			{
				AddSeparationLookupSpotColorPalette(spotColorPalette);
			}
		}

		/// <summary>
		/// Native shape of the progress callback; its int return carries the caller's answer as 1
		/// or 0.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int PrivoTecDocumentConversionDelegate(IntPtr docRef, double progress, IntPtr userInfo);

		/// <summary>
		/// Receives the progress value from native code; the bool it returns is passed back as 1
		/// for true and 0 for false.
		/// </summary>
		public delegate bool PrivoTecDocumentColorSpaceConversionDelegate(double progress);

		public PrivoTecDocument GetDocumentByConvertingToColorSpaceWithProfileAtPath(string profilePath, PrivoTecDocumentColorSpaceConversionDelegate callback)
		{
			Log("PrivoTecDocument.GetDocumentByConvertingToColorSpaceWithProfileAtPath()");
			// Without a callback the lambda always returns 1.
			var docRef = PrivoTecDocumentCreateDocumentByConvertingToColorSpaceWithProfileAtPath(ClassPtr, profilePath, IntPtr.Zero, (IntPtr docRef, double progress, IntPtr userInfo) => 
			{
				var result = true;
				if (callback != null)
				{
					result = callback(progress);
				}
				var resultint = result ? 1 : 0;
				Log("PrivoTecDocument.GetDocumentByConvertingToColorSpaceWithProfileAtPath() - return callback " + resultint);
				return resultint;			
			});
			// A zero handle from native code gives null instead of a wrapper.
			if (docRef == IntPtr.Zero)
			{
				return null;
			}
			// The converted document is a new handle owned by the returned wrapper, separate from
			// this one.
			return new PrivoTecDocument(docRef, true);
		}

		public PrivoTecDocument GetDocumentByConvertingSpotColorsToDeviceRGB(PrivoTecDocumentColorSpaceConversionDelegate callback)
		{
			// Same conversion pattern with no profile or color space argument and no logging.
			var docRef = PrivoTecDocumentCreateDocumentByConvertingSpotColorsToDeviceRGBEquivalents(ClassPtr, IntPtr.Zero, (IntPtr docRef, double progress, IntPtr userInfo) => 
			{
				var result = true;
				if (callback != null)
				{
					result = callback(progress);
				}
				if (!result)
				{
					return 0;
				}
				return 1;
			});
			if (docRef == IntPtr.Zero)
			{
				return null;
			}
			return new PrivoTecDocument(docRef, true);
		}

		public PrivoTecDocument GetDocumentByConvertingToColorSpace(PrivoTecColorSpace colorSpace, PrivoTecDocumentColorSpaceConversionDelegate callback)
		{
			Log("PrivoTecDocument.GetDocumentByConvertingToColorSpace() " + colorSpace.Description);
			var docRef = PrivoTecDocumentCreateDocumentByConvertingToColorSpace(ClassPtr, colorSpace.ClassPtr, IntPtr.Zero, (IntPtr docRef, double progress, IntPtr userInfo) => 
			{
				var result = true;
				if (callback != null)
				{
					result = callback(progress);
				}
				var resultint = result ? 1 : 0;
				Log("PrivoTecDocument.GetDocumentByConvertingToColorSpace() - return callback " + resultint);
				return resultint;			
			});
			if (docRef == IntPtr.Zero)
			{
				return null;
			}
			return new PrivoTecDocument(docRef, true);
		}

		public List<PrivoTecColor> ExtractDocumentColors()
		{
			var privoTecColors = new List<PrivoTecColor>();

			var count = (uint)0;
			IntPtr[] privoTecColorPtrs = null;
			// The first call passes a null array, so the native side only reports the number of
			// colors through count.
			var error = PrivoTecDocumentExtractDocumentColors(ClassPtr, privoTecColorPtrs, ref count);
			if (error == PrivoTecError.kPrivoTecErrorNoError)
			{
				// Example: if count comes back as 3, a three-slot array is filled on the second
				// call and three colors are wrapped.
				var buffer = new IntPtr[count];
				error = PrivoTecDocumentExtractDocumentColors(ClassPtr, buffer, ref count);
				if (error == PrivoTecError.kPrivoTecErrorNoError)
				{
					for (uint i = 0; i < count; ++i)
					{
						// Colors are wrapped with isOwned false, so these wrappers do not take
						// over the native objects.
						var privoTecColor = new PrivoTecColor(buffer[i], false);
						privoTecColors.Add(privoTecColor);
					}
				}
			}

			// Any error gives an empty list, never null.
			return privoTecColors;
		}

		/// <summary>
		/// Returns the native error code instead of throwing; the file type defaults to PDF.
		/// </summary>
		public PrivoTecError WriteToFileAtPath(string path, PrivoTecDocumentFileType type = PrivoTecDocumentFileType.kPrivoTecDocumentFileTypePDF)
		{
			return PrivoTecDocumentWriteToFileAtPath(ClassPtr, type, path);
		}

		public byte[] GetPDFData()
		{
			byte[] data = null;

			var length = (uint)0;
			// Size query with a null buffer; on success length holds the byte count.
			var error = PrivoTecDocumentCopyPDFData(ClassPtr, data, ref length);
			if (error == PrivoTecError.kPrivoTecErrorNoError)
			{
				data = new byte[length];
				error = PrivoTecDocumentCopyPDFData(ClassPtr, data, ref length);
				if (error != PrivoTecError.kPrivoTecErrorNoError)
				{
					// A failed second call returns null rather than a partly filled buffer.
					data = null;
				}
			}

			return data;
		}

		public PrivoTecRect GetBox(PrivoTecDocumentBox boxType)
		{
			var box = new PrivoTecRect();
			// Unlike the other getters, a failure here is reported through PrivoTecException.Raise
			// with the error value in the message.
			PrivoTecError error = PrivoTecDocumentGetBox(ClassPtr, boxType, ref box);
			if (error != PrivoTecError.kPrivoTecErrorNoError)
			{
				PrivoTecException.Raise("Box unavailable: " + error);
			}
			return box;
		}
	}
}
