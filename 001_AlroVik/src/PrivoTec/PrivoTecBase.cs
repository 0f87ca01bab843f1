/*
 * Base wrapper for native PrivoTec objects. It keeps the native pointer and whether this wrapper
 * owns it, and it runs the subclass's OnDispose hook once, from Dispose or from the finalizer,
 * after which ClassPtr is zero.
 */
using System;
using System.Runtime.InteropServices;
using AlraLio.Marshaler;

namespace PrivoTec {
	public abstract class PrivoTecBase : IPrivoTecBase, IDisposable {
		protected IntPtr mClassPtr = IntPtr.Zero;
		protected bool mOwned;
		private bool _disposed;

		[DllImport("PrivoTec.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PrivoTecLog([In] [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "AlraLio.Marshaler.UTF8Marshaler")] string val);

		/// <summary>
		/// Sends text to the native log as UTF-8 through the custom marshaler.
		/// </summary>
		public static void Log(string val) {
			PrivoTecLog(val);
		}

		public IntPtr ClassPtr { get { return mClassPtr; } }
		public bool Owned { get { return mOwned; } }

		public PrivoTecBase() {
			mClassPtr = IntPtr.Zero;
			mOwned = false;
		}

		public PrivoTecBase(IntPtr ownedClassPtr, bool isOwned) {
			// A zero handle is rejected through PrivoTecException.Raise, so a wrapper is never
			// built around a null pointer.
			if (ownedClassPtr == IntPtr.Zero) {
				PrivoTecException.Raise("PrivoTecBase - ownedClassPtr is NULL");
			}
			mClassPtr = ownedClassPtr;
			mOwned = isOwned;
		}

		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// OnDispose runs while mClassPtr still holds the pointer, so subclasses can free it. The
		/// _disposed flag stops a second Dispose or the finalizer from running it again.
		/// </summary>
		private void Dispose(bool disposing) {
			if (!_disposed) {
				OnDispose();
				mClassPtr = IntPtr.Zero;
				_disposed = true;
				if (disposing) {
					System.GC.SuppressFinalize(this);
				}
			}
		}

		protected virtual void OnDispose() {
		}

		~PrivoTecBase() {
			Dispose(false);
		}
	}
}
