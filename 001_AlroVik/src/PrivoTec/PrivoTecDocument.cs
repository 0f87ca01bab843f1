/*
 * Wraps a native PrivoTec document built from PDF bytes or a file path, and exposes conversions,
 * color extraction, output and page boxes by calling PrivoTec.dll with the stored pointer. Each
 * conversion hands the native side a callback that turns the caller's bool into 1 (continue) or 0
 * (stop), and wraps any non-zero result in a new owned document. Queries that return
 * variable-sized data call the native function twice: first with no buffer to learn the size, then
 * with a buffer of that size. Owned documents are deleted natively when disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using AlraLio.Marshaler;

namespace PrivoTec {
	public class PrivoTecDocument : PrivoTecBase {
		/// <summary>
		/// These values are passed to the native functions as numbers, so changing them changes
		/// what PrivoTec receives.
		/// </summary>
		public enum PrivoTecDocumentFileType {
			kPrivoTecDocumentFileTypePDF = 0,
			kPrivoTecDocumentFileTypeEPS = 1
		}
		public enum PrivoTecDocumentBox {
			kPrivoTecDocumentMediaBox = 0,
			kPrivoTecDocumentCropBox = 1,
			kPrivoTecDocumentBleedBox = 2,
			kPrivoTecDocumentTrimBox = 3,
			kPrivoTecDocumentArtBox = 4
		}

		/// <summary>
		/// Callback delegate used to return progress of a color space conversion (GetDocumentByConvertingToColorSpace())
		/// </summary>
		/// <param name="progress">0.0 - 1.0</param>
		/// <returns>Whether conversion shoud proceed (true = yes, false = stop conversion)</returns>
		public delegate bool PrivoTecDocumentColorSpaceConversionDelegate(double progress);
		/// <summary>
		/// Native code calls this with cdecl, and the int result is 1 to continue the conversion
		/// and 0 to stop it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int PrivoTecDocumentConversionDelegate(IntPtr docRef, double progress, IntPtr userInfo);

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateWithData(Byte[] data, UInt32 byteLength);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateWithFileAtPath([In] [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string path);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecDocumentDelete(IntPtr csRef);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecDocumentAddSeparationLookupSpotColorPalette(IntPtr docRef, IntPtr spotColorPaletteRef);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingToColorSpaceWithProfileAtPath(IntPtr docRef, [In] [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string profilePath, IntPtr userInfo, PrivoTecDocument.PrivoTecDocumentConversionDelegate callback);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingToColorSpace(IntPtr docRef, IntPtr colorSPaceRef, IntPtr userInfo, PrivoTecDocument.PrivoTecDocumentConversionDelegate callback);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr PrivoTecDocumentCreateDocumentByConvertingSpotColorsToDeviceRGBEquivalents(IntPtr docRef, IntPtr userInfo, PrivoTecDocument.PrivoTecDocumentConversionDelegate callback);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentExtractDocumentColors(IntPtr docRef, IntPtr[] extractedColorArrayRef, ref UInt32 numberOfColors);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentWriteToFileAtPath(IntPtr docRef, PrivoTecDocumentFileType type, [In] [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string path);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentCopyPDFData(IntPtr docRef, Byte[] data, ref UInt32 lengthInBytes);
		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern PrivoTecError PrivoTecDocumentGetBox(IntPtr docRef, PrivoTecDocumentBox boxType, ref PrivoTecRect box);


		/// <summary>
		/// Used to wrap documents returned by the conversions below; the caller decides ownership.
		/// </summary>
		protected internal PrivoTecDocument(IntPtr docRef, bool isOwned) : base(docRef, isOwned) {
			PrivoTecBase.Log("PrivoTecDocument(IntPtr docRef, bool isOwned)");
		}

		/// <summary>
		/// The length is read from pdfData before the native call, so a null array throws here. A
		/// zero native result is rejected by the base constructor.
		/// </summary>
		public PrivoTecDocument(Byte[] pdfData) : base(PrivoTecDocumentCreateWithData(pdfData, (UInt32)pdfData.Length), true) {
			PrivoTecBase.Log("PrivoTecDocument(byte[] pdfData)");
		}

		/// <summary>
		/// Opens the file at the given path, and the wrapper owns the resulting native document.
		/// </summary>
		public PrivoTecDocument(string profilePath) : base(PrivoTecDocumentCreateWithFileAtPath(profilePath), true) {
			PrivoTecBase.Log("PrivoTecDocument(string profilePath))");
		}

		/// <summary>
		/// Non-owned wrappers leave the native object alone. The ClassPtr check skips deletion when
		/// the pointer is already zero.
		/// </summary>
		protected override void OnDispose() {
			if (ClassPtr != IntPtr.Zero && Owned) {
				PrivoTecBase.Log("PrivoTecDocument.OnDispose()");
				PrivoTecDocumentDelete(ClassPtr);
			}
		}

		public void AddSeparationLookupSpotColorPalette(PrivoTecSpotColorPalette spotColorPalette) {
			PrivoTecBase.Log("PrivoTecDocument.AddSeparationLookupSpotColorPalette()");
			PrivoTecDocumentAddSeparationLookupSpotColorPalette(ClassPtr, spotColorPalette.ClassPtr);
		}

		/// <summary>
		/// Registers each palette in list order through the single-palette method; an empty list
		/// registers nothing.
		/// </summary>
		public void AddSeparationLookupSpotColorPalettes(List<PrivoTecSpotColorPalette> spotColorPalettes) {
			PrivoTecBase.Log("PrivoTecDocument.AddSeparationLookupSpotColorPalettes()");
			foreach (PrivoTecSpotColorPalette palette in spotColorPalettes) {
				AddSeparationLookupSpotColorPalette(palette);
			}
		}

		public PrivoTecDocument GetDocumentByConvertingToColorSpaceWithProfileAtPath(string profilePath, PrivoTecDocumentColorSpaceConversionDelegate callback) {
			PrivoTecBase.Log("PrivoTecDocument.GetDocumentByConvertingToColorSpaceWithProfileAtPath()");
			IntPtr newDocPtr = PrivoTecDocumentCreateDocumentByConvertingToColorSpaceWithProfileAtPath(ClassPtr
				, profilePath
				, IntPtr.Zero
				, new PrivoTecDocumentConversionDelegate((docRef, progress, userInfo) => {
					// A null callback means the conversion always continues.
					bool cont = true;
					if (callback != null) {
						cont = callback(progress);
					}
					int result = cont ? 1 : 0;
					PrivoTecBase.Log("PrivoTecDocument.GetDocumentByConvertingToColorSpaceWithProfileAtPath() - return callback " + result);
					return result;
				})
			);
			// A zero pointer from the native call yields null rather than a wrapper, so callers
			// must check the result.
			if (newDocPtr == IntPtr.Zero) {
				return null;
			}
			return new PrivoTecDocument(newDocPtr, true);
		}

		public PrivoTecDocument GetDocumentByConvertingSpotColorsToDeviceRGB(PrivoTecDocumentColorSpaceConversionDelegate callback) {
			IntPtr newDocPtr = PrivoTecDocumentCreateDocumentByConvertingSpotColorsToDeviceRGBEquivalents(ClassPtr
				, IntPtr.Zero
				, new PrivoTecDocumentConversionDelegate((docRef, progress, userInfo) => {
					bool cont = true;
					if (callback != null) {
						cont = callback(progress);
					}
					// Uses the same 1/0 mapping as the other conversions, but without logging.
					if (!cont) {
						return 0;
					}
					return 1;
				})
			);
			if (newDocPtr == IntPtr.Zero) {
				return null;
			}
			return new PrivoTecDocument(newDocPtr, true);
		}

		public PrivoTecDocument GetDocumentByConvertingToColorSpace(PrivoTecColorSpace colorSpace, PrivoTecDocumentColorSpaceConversionDelegate callback) {
			PrivoTecBase.Log("PrivoTecDocument.GetDocumentByConvertingToColorSpace() " + colorSpace.Description);
			IntPtr newDocPtr = PrivoTecDocumentCreateDocumentByConvertingToColorSpace(ClassPtr
				, colorSpace.ClassPtr
				, IntPtr.Zero
				, new PrivoTecDocumentConversionDelegate((docRef, progress, userInfo) => {
					bool cont = true;
					if (callback != null) {
						cont = callback(progress);
					}
					int result = cont ? 1 : 0;
					PrivoTecBase.Log("PrivoTecDocument.GetDocumentByConvertingToColorSpace() - return callback " + result);
					return result;
				})
			);
			if (newDocPtr == IntPtr.Zero) {
				return null;
			}
			return new PrivoTecDocument(newDocPtr, true);
		}

		public List<PrivoTecColor> ExtractDocumentColors() {
			List<PrivoTecColor> colors = new List<PrivoTecColor>();
			UInt32 colorCount = 0;
			IntPtr[] colorPointers = null;

			// The first call passes a null array so that the native side only reports the count in
			// colorCount.
			PrivoTecError error = PrivoTecDocumentExtractDocumentColors(ClassPtr, colorPointers, ref colorCount);
			if (error == PrivoTecError.kPrivoTecErrorNoError) {
				colorPointers = new IntPtr[colorCount];
				error = PrivoTecDocumentExtractDocumentColors(ClassPtr, colorPointers, ref colorCount);
				if (error == PrivoTecError.kPrivoTecErrorNoError) {
					for (UInt32 x = 0; x < colorCount; ++x) {
						// Each pointer is wrapped with isOwned false.
						PrivoTecColor color = new PrivoTecColor(colorPointers[x], false);
						colors.Add(color);
					}
				}
			}
			// An error in either native call yields an empty or partly unfilled result without an
			// exception; a failed first call returns an empty list.
			return colors;
		}

		/// <summary>
		/// Defaults to PDF, and the error code is returned to the caller rather than raised.
		/// </summary>
		public PrivoTecError WriteToFileAtPath(string path, PrivoTecDocumentFileType type = PrivoTecDocumentFileType.kPrivoTecDocumentFileTypePDF) {
			return PrivoTecDocumentWriteToFileAtPath(ClassPtr, type, path);
		}

		public byte[] GetPDFData() {
			byte[] data = null;
			UInt32 length = 0;

			// Size query: with a null buffer, the native call only fills length.
			PrivoTecError error = PrivoTecDocumentCopyPDFData(ClassPtr, data, ref length);
			if (error == PrivoTecError.kPrivoTecErrorNoError) {
				data = new byte[length];
				error = PrivoTecDocumentCopyPDFData(ClassPtr, data, ref length);
				// A failed second call discards the buffer, so callers see null for any failure.
				if (error != PrivoTecError.kPrivoTecErrorNoError) {
					data = null;
				}
			}
			return data;
		}

		/// <summary>
		/// Unlike the other queries, a failure here raises through PrivoTecException.Raise, with
		/// the error code in the message.
		/// </summary>
		public PrivoTecRect GetBox(PrivoTecDocumentBox boxType) {
			PrivoTecRect result = new PrivoTecRect();
			PrivoTecError error = PrivoTecDocumentGetBox(ClassPtr, boxType, ref result);
			if (error != PrivoTecError.kPrivoTecErrorNoError) {
				PrivoTecException.Raise("Box unavailable: " + error);
			}
			return result;
		}
	}
}
