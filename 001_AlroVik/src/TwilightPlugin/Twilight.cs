/*
 * Sets up the native Twilight update library with settings and callbacks taken from an
 * IUpdateSettingsProvider, and then lets callers start update checks. The constructor fills a
 * sequential init struct and calls TwilightInitialize once. In that struct, the provider's methods
 * go in as function-pointer delegates, and the appcast URL and module path as pinned,
 * NUL-terminated UTF-8 buffers. CheckForUpdates only passes flags to the library, so it relies on
 * that initialization. The finalizer releases the pinned buffers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TwilightPlugin
{
    public class Twilight
    {
        [Flags]
		private enum TwilightCheckFlags
		{
			Default			= 0,
			/// <summary>
			/// A single bit, which CheckForUpdates sets when forceCheck is true.
			/// </summary>
			ForceCheck		= 1 << 0,
		}

		//Typedefs
		[return: MarshalAs( UnmanagedType.I1 )]
		private delegate bool ApplicationBusyDelegate( [MarshalAs( UnmanagedType.IUnknown )] Object userState );
		private delegate void UpdateCheckFinishedDelegate( [MarshalAs( UnmanagedType.IUnknown )] Object userState );
        private delegate void DebuggingDelegate(string message);

		//Initialization Parameters
		private struct TwilightInitParams
		{
			/// <summary>
			/// Set in the constructor to the marshalled size of the struct.
			/// </summary>
			public UInt32 Size;
			public IntPtr AppcastUrl;
			[MarshalAs( UnmanagedType.IUnknown )]
			public Object CallbackCookie;
			[MarshalAs( UnmanagedType.FunctionPtr )]
			public ApplicationBusyDelegate ApplicationBusyCallback;
			[MarshalAs( UnmanagedType.FunctionPtr )]
			public UpdateCheckFinishedDelegate UpdateCheckFinishedCallback;
			public Int32 MainWindow;
			public IntPtr ApplicationIcon;
			public UInt16 PreferredLanguage;
			/// <summary>
			/// Field order and sizes must match the native layout; this field keeps the two 16-bit
			/// values together at four bytes, ahead of the next pointer.
			/// </summary>
			public UInt16 Padding1;
			[MarshalAs( UnmanagedType.FunctionPtr )]
			public DebuggingDelegate DebuggingCallback;
			public IntPtr ApplicationPath;
		}

		private IUpdateSettingsProvider _updateSettingsProvider;
		/// <summary>
		/// These handles keep the UTF-8 buffers fixed in memory while their addresses sit in
		/// _initParams; only the finalizer frees them.
		/// </summary>
		private GCHandle _pinnedAppcastUrl;
        private GCHandle _pinnedModulePath;

		//Initializer
		private readonly TwilightInitParams _initParams;

		//Entry Points
		[DllImport( "Twilight.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern int TwilightInitialize( ref TwilightInitParams initParams );

		[DllImport( "Twilight.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern void TwilightCheckForUpdates( [MarshalAs( UnmanagedType.I4 )] TwilightCheckFlags flags );

        public Twilight(IUpdateSettingsProvider updateSettingsProvider, Object userState = null)
		{
			_updateSettingsProvider = updateSettingsProvider;
			_initParams = new TwilightInitParams();
			// Marshal.SizeOf gives the unmanaged size, which counts the delegate fields as
			// pointers.
			_initParams.Size = ( UInt32 ) Marshal.SizeOf( typeof( TwilightInitParams ) );
			_initParams.CallbackCookie = userState;
            // Delegates stored in the _initParams field stay reachable for as long as this
            // instance does.
            _initParams.DebuggingCallback = new DebuggingDelegate(updateSettingsProvider.DebuggingMessageReceived);
            _initParams.ApplicationBusyCallback = new ApplicationBusyDelegate(updateSettingsProvider.IsApplicationBusy);
            _initParams.UpdateCheckFinishedCallback = new UpdateCheckFinishedDelegate(updateSettingsProvider.UpdateCheckFinished);
            _initParams.PreferredLanguage = (UInt16)updateSettingsProvider.GetLanguageId();

			//Appcast URL
			var appcastUrl = updateSettingsProvider.GetAppcastUrl();
			// The explicit "\0" adds the C-style terminator that the UTF-8 byte array otherwise
			// lacks.
			var appcastUrlBytes = Encoding.UTF8.GetBytes( appcastUrl + "\0" );
			// Pinning stops the garbage collector from moving the array, so the address passed to
			// native code stays valid.
			_pinnedAppcastUrl = GCHandle.Alloc( appcastUrlBytes, GCHandleType.Pinned );
			_initParams.AppcastUrl = _pinnedAppcastUrl.AddrOfPinnedObject();

			//Main Window
			_initParams.MainWindow = updateSettingsProvider.GetMainWindow();
            
			//Application icon
			var icon = updateSettingsProvider.GetApplicationIcon();
			// Without an icon, the handle stays IntPtr.Zero.
			if( icon != null )
				_initParams.ApplicationIcon = icon.Handle;

            //Application Path
            var modulePath = updateSettingsProvider.GetModulePath();
            // A null path leaves ApplicationPath at zero and _pinnedModulePath unallocated, which
            // the finalizer checks for.
            if (modulePath != null)
            {
                var modulePathBytes = Encoding.UTF8.GetBytes(modulePath + "\0");
                _pinnedModulePath = GCHandle.Alloc(modulePathBytes, GCHandleType.Pinned);
                _initParams.ApplicationPath = _pinnedModulePath.AddrOfPinnedObject();
            }


			//Initialize Twilight
			TwilightInitialize( ref _initParams );
		}

		~Twilight()
		{
			// IsAllocated guards against freeing a handle that was never allocated.
			if( _pinnedAppcastUrl.IsAllocated )
				_pinnedAppcastUrl.Free();

            if (_pinnedModulePath.IsAllocated)
                _pinnedModulePath.Free();
		}

        public void CheckForUpdates(bool forceCheck)
		{
			var flags = TwilightCheckFlags.Default;

			if( forceCheck )
				flags |= TwilightCheckFlags.ForceCheck;

			// The flags are marshalled as a 4-byte integer: 0 normally, and 1 when the check is
			// forced.
			TwilightCheckForUpdates( flags );
		}
    }
}
