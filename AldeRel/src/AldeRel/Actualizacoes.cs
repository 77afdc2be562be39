/*
 * Calls the remote GetDVersions operation synchronously and returns the table it sends back. Three
 * AsyncCompletedEventArgs subclasses each keep a results array and expose its first element, which
 * they read only after the base class's error and cancellation check.
 */
namespace AldeRel.pt.jalridor.wsactualizacoes
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    // Client proxy of the update server's ASMX web service. Its address comes from the
    // appSettings key below in AldeRel.exe.config.
    [WebServiceBinding(Name = "ActualizacoesSoap", Namespace = "http://tempuri.org/")]
    public class Actualizacoes : SoapHttpClientProtocol
    {
        public Actualizacoes()
        {
            // A missing key makes AppSettings return null, which leaves Url unset until a caller
            // assigns one.
            this.Url = ConfigurationManager.AppSettings["AldeRel_pt_jalridor_wsactualizacoes_Actualizacoes"];
        }

        /// <summary>
        /// The action URI, namespaces and wrapped literal style must match the server's WSDL for
        /// the request to be understood.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetDVersions", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable GetDVersions(int pp, string packagename)
        {
            // Arguments follow the operation's declared order, and Invoke returns the deserialized
            // response values.
            object[] results = this.Invoke("GetDVersions", new object[] { pp, packagename });
            // The single return value sits at index 0, and the cast expects a DataTable.
            return (DataTable)results[0];
        }
    }

    public class ListaAplicacoesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal ListaAplicacoesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public object Result
        {
            // RaiseExceptionIfNecessary throws for a failed or cancelled call, so results[0] is
            // read only after success.
            get { this.RaiseExceptionIfNecessary(); return this.results[0]; }
        }
    }

    public class GetDVersionsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal GetDVersionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public DataTable Result
        {
            get { this.RaiseExceptionIfNecessary(); return (DataTable)this.results[0]; }
        }
    }

    public class VerAplicCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal VerAplicCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public object Result
        {
            get { this.RaiseExceptionIfNecessary(); return this.results[0]; }
        }
    }
}
