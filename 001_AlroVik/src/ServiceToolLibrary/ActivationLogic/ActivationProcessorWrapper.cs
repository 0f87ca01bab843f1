/*
 * Wraps a native registration library. One call fetches this computer's activation code. The other
 * hands a server response, the activation code and a serial number to native decoding, and
 * collects the outcome through a callback. Decoding is given a temporary file path, which is
 * deleted afterwards whatever happens.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ServiceToolLibrary.Utils;

namespace ServiceToolLibrary.ActivationLogic
{
    public class ActivationProcessorWrapper : IActivationProcessorWrapper
    {
        private const string DllName = "RegistrationProcessor.dll";
        private readonly IFileUtility _fileUtility;
        public ActivationProcessorWrapper(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public string GetComputerActivationCode()
        {
            // Native code writes the activation code into this 256-character buffer; a result of
            // zero or less is treated as failure.
            var sb = new StringBuilder(256);
            var result = GetActivationCode(sb);
            if (result <= 0)
            {
                throw new ApplicationException("Could not determine activation code.");
            }
            return sb.ToString();
        }

        public bool DecodeResponse(string response, string activationCode, string serialNumber, out int webResult)
        {
            var success = false;
            var localResult = -1;
            // A null or empty response returns false with a webResult of -1, and native code is
            // never called.
            if (response == null || response.Equals(""))
            {
                webResult = localResult;
                return false;
            }
            IntPtr r, ac, sn;
            // The three strings are copied into unmanaged memory as ANSI text, while the file name
            // is passed as a wide string.
            r = Marshal.StringToHGlobalAnsi(response);
            ac = Marshal.StringToHGlobalAnsi(activationCode);
            sn = Marshal.StringToHGlobalAnsi(serialNumber);

            var registrationFileName = _fileUtility.GetTempFilePath();
            try
            { 
                // The callback's values are read after the native call returns; if it never fires,
                // the method returns false and webResult stays -1.
                DecodeResponse(r, ac, sn, registrationFileName, (bool cryptoStatusOk, int result) =>
                    {
                        success = cryptoStatusOk;
                        localResult = result;
                    });
            }
            finally
            {
                _fileUtility.DeleteFile(registrationFileName);
            }

            webResult = localResult;
            
            return success;
        }

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetActivationCode(StringBuilder activationCode);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DecodeResponse(IntPtr response, IntPtr activationCode, IntPtr serialNumber, 
            [MarshalAs(UnmanagedType.LPWStr)] string registrationFileName, RegistrationDecodeResponseCallbackProc callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RegistrationDecodeResponseCallbackProc(bool cryptoStatusOK, int result);
    }
}
