/*
 * Client proxy for a SOAP registration service. Four remote operations each come as a blocking
 * method that calls Invoke and casts the first reply value, and as a pair of Async methods that
 * call InvokeAsync and later raise a matching Completed event. On completion a private
 * On...OperationCompleted callback wraps the InvokeCompletedEventArgs in an operation-specific
 * event-args class whose Result property rethrows any error or cancellation. ActivationInfo is the
 * XML reply shape for two of the operations. The endpoint comes from application settings, and the
 * Url and UseDefaultCredentials overrides share a flag: default credentials picked automatically
 * for a localhost endpoint are dropped when the Url moves elsewhere, unless the caller set the
 * credentials setting.
 */
namespace GalsaLio.com.alralio.www {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Web.Services.WebServiceBindingAttribute(Name="RegistrationWebServiceSoap", Namespace="http://registration.example/")]
    public class RegistrationWebService : global::System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Completion callbacks are created on the first asynchronous call of their operation and
        /// reused after that; each forwards to the matching On...OperationCompleted method.
        /// </summary>
        private System.Threading.SendOrPostCallback RegisterProductOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterProductWithCustomerNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetActivationInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback UnregisterProductOperationCompleted;
        
        /// <summary>
        /// True once a caller has written UseDefaultCredentials, or from construction when the
        /// endpoint is not local; while false, moving the Url away from localhost switches default
        /// credentials off.
        /// </summary>
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public RegistrationWebService() {
            // Assigning through the overriding Url property runs its setter, but the base Url is
            // not yet a localhost address, so the credential check there does not fire and the
            // value is just stored.
            this.Url = global::GalsaLio.Properties.Settings.Default.GalsaLio_com_alralio_www_RegistrationWebService;
            // Example: a localhost endpoint on port 8080 counts as local, so the proxy uses the
            // process's default credentials.
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                // Reset after the property setter above, which marks the flag true; leaving it
                // false lets a later move to a non-local Url undo this automatic choice.
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                // A non-local starting endpoint counts as an explicit choice, so later Url changes
                // never touch the credentials setting.
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                // Only a change from a local to a non-local Url, with credentials never set by the
                // caller, triggers the reset; localhost:8080 to a remote host turns default
                // credentials off, while remote to remote leaves them as they are.
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    // Writes the base property directly so the explicit flag stays false.
                    base.UseDefaultCredentials = false;
                }
                // Stored after the check because the check reads the old base.Url.
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                // Any write by a caller, even of the current value, marks the setting as explicit
                // and stops the Url setter from changing it.
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event RegisterProductCompletedEventHandler RegisterProductCompleted;
        
        /// <remarks/>
        public event RegisterProductWithCustomerNameCompletedEventHandler RegisterProductWithCustomerNameCompleted;
        
        /// <remarks/>
        public event GetActivationInfoCompletedEventHandler GetActivationInfoCompleted;
        
        /// <remarks/>
        public event UnregisterProductCompletedEventHandler UnregisterProductCompleted;
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration.example/RegisterProduct", RequestNamespace="http://registration.example/", ResponseNamespace="http://registration.example/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string RegisterProduct(string activationCode, string serialNumber, string productName) {
            // Invoke sends the wrapped SOAP request and blocks for the reply; the array holds the
            // response values in order, and SOAP faults or transport failures come out of this
            // call as exceptions.
            object[] results = this.Invoke("RegisterProduct", new object[] {
                        activationCode,
                        serialNumber,
                        productName});
            // The reply carries a single string at index zero.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterProductAsync(string activationCode, string serialNumber, string productName) {
            // Passes a null userState, which the Completed event then reports as its UserState.
            this.RegisterProductAsync(activationCode, serialNumber, productName, null);
        }
        
        /// <remarks/>
        public void RegisterProductAsync(string activationCode, string serialNumber, string productName, object userState) {
            // Lazy creation keeps one callback per operation for the lifetime of the proxy.
            if ((this.RegisterProductOperationCompleted == null)) {
                this.RegisterProductOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterProductOperationCompleted);
            }
            // Returns at once; when the call finishes the callback below runs with an
            // InvokeCompletedEventArgs, and userState identifies this call to CancelAsync and to
            // the Completed handler.
            this.InvokeAsync("RegisterProduct", new object[] {
                        activationCode,
                        serialNumber,
                        productName}, this.RegisterProductOperationCompleted, userState);
        }
        
        /// <summary>
        /// With no handler attached the outcome, including any error, is discarded; otherwise the
        /// raw results, error, cancellation flag and userState are copied into the operation's own
        /// event-args type.
        /// </summary>
        private void OnRegisterProductOperationCompleted(object arg) {
            if ((this.RegisterProductCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterProductCompleted(this, new RegisterProductCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration.example/RegisterProductWithCustomerName", RequestNamespace="http://registration.example/", ResponseNamespace="http://registration.example/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ActivationInfo RegisterProductWithCustomerName(string activationCode, string serialNumber, string productName, string customerName) {
            // Same request as RegisterProduct plus customerName, but the reply is deserialized
            // into an ActivationInfo rather than a string.
            object[] results = this.Invoke("RegisterProductWithCustomerName", new object[] {
                        activationCode,
                        serialNumber,
                        productName,
                        customerName});
            return ((ActivationInfo)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterProductWithCustomerNameAsync(string activationCode, string serialNumber, string productName, string customerName) {
            this.RegisterProductWithCustomerNameAsync(activationCode, serialNumber, productName, customerName, null);
        }
        
        /// <remarks/>
        public void RegisterProductWithCustomerNameAsync(string activationCode, string serialNumber, string productName, string customerName, object userState) {
            if ((this.RegisterProductWithCustomerNameOperationCompleted == null)) {
                this.RegisterProductWithCustomerNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterProductWithCustomerNameOperationCompleted);
            }
            this.InvokeAsync("RegisterProductWithCustomerName", new object[] {
                        activationCode,
                        serialNumber,
                        productName,
                        customerName}, this.RegisterProductWithCustomerNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Same dispatch as the RegisterProduct callback, producing the event-args type whose
        /// Result is an ActivationInfo.
        /// </summary>
        private void OnRegisterProductWithCustomerNameOperationCompleted(object arg) {
            if ((this.RegisterProductWithCustomerNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterProductWithCustomerNameCompleted(this, new RegisterProductWithCustomerNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration.example/GetActivationInfo", RequestNamespace="http://registration.example/", ResponseNamespace="http://registration.example/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ActivationInfo GetActivationInfo(string activationCode, string serialNumber, string productName, string customerName) {
            // Sends the same four arguments as RegisterProductWithCustomerName under a different
            // SOAP action and returns the same ActivationInfo shape.
            object[] results = this.Invoke("GetActivationInfo", new object[] {
                        activationCode,
                        serialNumber,
                        productName,
                        customerName});
            return ((ActivationInfo)(results[0]));
        }
        
        /// <remarks/>
        public void GetActivationInfoAsync(string activationCode, string serialNumber, string productName, string customerName) {
            this.GetActivationInfoAsync(activationCode, serialNumber, productName, customerName, null);
        }
        
        /// <remarks/>
        public void GetActivationInfoAsync(string activationCode, string serialNumber, string productName, string customerName, object userState) {
            if ((this.GetActivationInfoOperationCompleted == null)) {
                this.GetActivationInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetActivationInfoOperationCompleted);
            }
            this.InvokeAsync("GetActivationInfo", new object[] {
                        activationCode,
                        serialNumber,
                        productName,
                        customerName}, this.GetActivationInfoOperationCompleted, userState);
        }
        
        private void OnGetActivationInfoOperationCompleted(object arg) {
            if ((this.GetActivationInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetActivationInfoCompleted(this, new GetActivationInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [global::System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://registration.example/UnregisterProduct", RequestNamespace="http://registration.example/", ResponseNamespace="http://registration.example/", Use=global::System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=global::System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UnregisterProduct(string serialNumber, string productName) {
            // Unlike the other operations this one takes no activation code, only the serial
            // number and product name.
            object[] results = this.Invoke("UnregisterProduct", new object[] {
                        serialNumber,
                        productName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UnregisterProductAsync(string serialNumber, string productName) {
            this.UnregisterProductAsync(serialNumber, productName, null);
        }
        
        /// <remarks/>
        public void UnregisterProductAsync(string serialNumber, string productName, object userState) {
            if ((this.UnregisterProductOperationCompleted == null)) {
                this.UnregisterProductOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUnregisterProductOperationCompleted);
            }
            this.InvokeAsync("UnregisterProduct", new object[] {
                        serialNumber,
                        productName}, this.UnregisterProductOperationCompleted, userState);
        }
        
        private void OnUnregisterProductOperationCompleted(object arg) {
            if ((this.UnregisterProductCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UnregisterProductCompleted(this, new UnregisterProductCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            // Forwards to the base class, which finds the pending asynchronous call by the
            // userState given to its Async method.
            base.CancelAsync(userState);
        }
        
        /// <summary>
        /// Treats an endpoint as local only when its host is localhost in any letter case and its
        /// port is 1024 or above; localhost:80 is not local, LOCALHOST:5000 is.
        /// </summary>
        private bool IsLocalFileSystemWebService(string url) {
            // Null or empty addresses count as non-local and are never parsed.
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            // A non-empty string that is not an absolute URI makes the Uri constructor throw, so
            // an invalid Url fails here before any request is sent.
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://registration.example/")]
    public class ActivationInfo {
        
        /// <summary>
        /// One reply from the activation operations; the XML serializer fills these through the
        /// public properties, so absent elements leave the day counts at zero and Result null.
        /// </summary>
        private int totalDaysField;
        
        private int remainingDaysField;
        
        private string resultField;
        
        /// <remarks/>
        public int TotalDays {
            get {
                return this.totalDaysField;
            }
            set {
                this.totalDaysField = value;
            }
        }
        
        /// <remarks/>
        public int RemainingDays {
            get {
                return this.remainingDaysField;
            }
            set {
                this.remainingDaysField = value;
            }
        }
        
        /// <remarks/>
        public string Result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RegisterProductCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Raw response values from InvokeCompletedEventArgs, read only through Result.
        /// </summary>
        private object[] results;
        
        internal RegisterProductCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                // Throws before touching results if the call failed or was cancelled: a
                // TargetInvocationException wrapping the error, or an InvalidOperationException
                // for cancellation.
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class RegisterProductWithCustomerNameCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal RegisterProductWithCustomerNameCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ActivationInfo Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Casts the first value to ActivationInfo, the same shape the blocking
                // RegisterProductWithCustomerName returns.
                return ((ActivationInfo)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetActivationInfoCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetActivationInfoCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public ActivationInfo Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Same guard and cast as the RegisterProductWithCustomerName event args, since
                // both operations reply with ActivationInfo.
                return ((ActivationInfo)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UnregisterProductCompletedEventArgs : global::System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UnregisterProductCompletedEventArgs(object[] results, global::System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                // The string here is the unregister reply, read only after the same error and
                // cancellation guard.
                return ((string)(this.results[0]));
            }
        }
    }
}
