/*
 * Calls the native RegistrationProcessor.dll to read this computer's activation code and to decode
 * an activation response. DecodeResponse passes the response, activation code and serial number to
 * the native side as ANSI strings, together with a temporary data file path. It takes the outcome
 * from a callback and deletes that file afterwards, whether or not the call succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ServiceToolLibrary.Utils;

using System.Web.Services.Protocols;
using Microsoft.Win32;

namespace ServiceToolLibrary.ActivationLogic
{
    public class ActivationProcessorWrapper : IActivationProcessorWrapper
    {
        private const string DllName = "RegistrationProcessor.dll";

        private readonly IFileUtility _fileUtility;

        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetActivationCode(StringBuilder activationCode);

        [DllImport(DllName, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern void DecodeResponse(IntPtr response, IntPtr activationCode, IntPtr serialNumber,
            [MarshalAs(UnmanagedType.LPWStr)]String dataFileName, RegistrationDecodeResponseCallbackProc callback);

        public ActivationProcessorWrapper(IFileUtility fileUtility)
        {
            _fileUtility = fileUtility;
        }

        public string GetComputerActivationCode()
        {
            // The native code writes into a 256-character buffer; a result of 0 or less means
            // failure and throws.
            StringBuilder localCode = new StringBuilder(256);
            var codeResult = GetActivationCode(localCode);
            if (codeResult <= 0) //Error
            {
                throw new ApplicationException("Could not determine activation code.");
            }

            return localCode.ToString();
        }

        public bool DecodeResponse(string response, string activationCode, string serialNumber, out int webResult)
        {
            // A null or empty response returns false with -1 without calling the native code.
            if (response == null || response.Equals(""))
            {
                webResult = -1;
                return false;
            }

            var responsePtr = Marshal.StringToHGlobalAnsi(response);
            var activationCodePtr = Marshal.StringToHGlobalAnsi(activationCode);
            var serialNumberPtr = Marshal.StringToHGlobalAnsi(serialNumber);

            // This temporary path is handed to the native side and removed in finally, even if the
            // call throws.
            var registrationDataFilePath = _fileUtility.GetTempFilePath();

            var success = false;
            var localResult = -1;

            try
            {
                // success and localResult hold what the callback set while the native call ran; if
                // the callback never fires, false and -1 are returned.
                DecodeResponse(responsePtr, activationCodePtr, serialNumberPtr, registrationDataFilePath,
                    (cryptoStatusOk, result) =>
                    {
                        success = cryptoStatusOk;
                        localResult = result;
                    }
                );
            }
            finally
            {
                _fileUtility.DeleteFile(registrationDataFilePath);
            }
            
            webResult = localResult;
            return success;
        }

        /// <summary>
        /// Uses Cdecl to match the imports; the native side calls it with the decode status and a
        /// result code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void RegistrationDecodeResponseCallbackProc(bool cryptoStatusOK, int result);
    }
}
