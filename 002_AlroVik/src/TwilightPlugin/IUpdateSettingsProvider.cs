/*
 * Declares what an implementer supplies for update checks: busy and finished callbacks per
 * userState, appcast URL, main window, icon, language id, debug messages and module path.
 */
namespace TwilightPlugin
{
    public interface IUpdateSettingsProvider
    {
        bool IsApplicationBusy(object userState);
        void UpdateCheckFinished(object userState);
        string GetAppcastUrl();
        int GetMainWindow();
        System.Drawing.Icon GetApplicationIcon();
        int GetLanguageId();
        void DebuggingMessageReceived(string message);
        string GetModulePath();
    }
}
