/*
 * Declares getting a computer activation code and decoding a response into a bool plus an out int.
 */
using Microsoft.Win32;
using ServiceToolLibrary.ActivationLogic;

namespace ServiceToolLibrary.ActivationLogic
{
    public interface IActivationProcessorWrapper
    {
        string GetComputerActivationCode();
        bool DecodeResponse(string response, string activationCode, string serialNumber, out int webResult);
    }
}
