using System.Windows;
using System.Windows.Interop;

using Microsoft.Win32;
using System.Windows.Threading;

namespace GalsaLio.com.alralio.www
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void RegisterProductCompletedEventHandler(object sender, RegisterProductCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void RegisterProductWithCustomerNameCompletedEventHandler(object sender, RegisterProductWithCustomerNameCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void GetActivationInfoCompletedEventHandler(object sender, GetActivationInfoCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    public delegate void UnregisterProductCompletedEventHandler(object sender, UnregisterProductCompletedEventArgs e);

}
