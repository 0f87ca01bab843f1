// Stand-in for the VSTO runtime's application namespaces (Microsoft.VisualStudio.Tools.Applications
// and .Runtime). This project's files import them but call nothing in them, so they hold no
// public type; each internal class only makes its namespace exist.

namespace Microsoft.VisualStudio.Tools.Applications
{
    internal static class NamespaceHolder { }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    internal static class NamespaceHolder { }
}
