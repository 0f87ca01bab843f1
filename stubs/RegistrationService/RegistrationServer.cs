// Stand-in for the licence server: the registration web service (SOAP 1.1, namespace
// http://registration.example/) that GalsaLio.com.alralio.www.RegistrationWebService calls.
// It listens on loopback only and answers RegisterProduct, the one operation the add-ins call,
// always refusing: no registration code. Any other request gets a SOAP fault.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace RegistrationService
{
    public sealed class RegistrationServer : IDisposable
    {
        private const string Ns = "http://registration.example/";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Operation = "RegisterProduct";

        private HttpListener _listener;
        private Thread _thread;

        /// <summary>The service URL for the client (the Settings value).</summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts listening on prefix (like "http://localhost:8731/"); null or empty takes a free
        /// loopback port.
        /// </summary>
        public void Start(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                prefix = "http://localhost:" + port + "/";
            }
            if (!prefix.EndsWith("/")) prefix += "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Url = prefix + "RegistrationWebService.asmx";
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
        }

        private void Serve()
        {
            var listener = _listener;
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.Abort(); }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"', ' ');
            string name = action.StartsWith(Ns) ? action.Substring(Ns.Length) : null;
            string body;
            int status = 200;
            if (name != Operation)
            {
                status = 500;
                body = Fault("soap:Client", "Unknown SOAPAction '" + action + "'.");
            }
            else if (!RequestNames(context.Request, name))
            {
                status = 500;
                body = Fault("soap:Client", "The request body is not a " + name + " element.");
            }
            else
            {
                body = string.Format("<{0}Response xmlns=\"{1}\"><{0}Result></{0}Result></{0}Response>", name, Ns);
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs
                + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // True when the request is a SOAP envelope whose body holds the operation's element.
        private static bool RequestNames(HttpListenerRequest request, string name)
        {
            var doc = new XmlDocument();
            try
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    doc.LoadXml(reader.ReadToEnd());
            }
            catch (XmlException) { return false; }
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("soap", SoapNs);
            ns.AddNamespace("r", Ns);
            return doc.SelectSingleNode("/soap:Envelope/soap:Body/r:" + name, ns) != null;
        }

        private static string Fault(string code, string text)
        {
            return "<soap:Fault><faultcode>" + code + "</faultcode><faultstring>" + SecurityElement.Escape(text) + "</faultstring></soap:Fault>";
        }

        /// <summary>mono RegistrationService.exe [prefix-or-port]; port 0 takes a free one; runs until killed.</summary>
        public static void Main(string[] args)
        {
            string arg = args.Length > 0 ? args[0] : "8731";
            int port;
            var server = new RegistrationServer();
            server.Start(!int.TryParse(arg, out port) ? arg : port == 0 ? null : "http://localhost:" + port + "/");
            Console.WriteLine(server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
