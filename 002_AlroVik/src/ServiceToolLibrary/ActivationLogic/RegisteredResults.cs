/*
 * Two enums; each puts value 0 first, so an unset field reads as Registered or NotSet
 * respectively.
 */
using ServiceToolLibrary;

namespace ServiceToolLibrary.ActivationLogic
{
    public enum RegisteredResults
    {
        Registered = 0,
        NotRegistered,
        InvalidCode,
        InvalidKeyFile
    };
    public enum ActivationModes
    {
        NotSet = 0,
        DeviceSerialNumber,
        UserEnteredCode
    };
}
