/*
 * Hosts the AldeRel SOAP service inside a Windows service. OnStart reads the settings through
 * MainMod.ReadConfig, builds a BasicHttpBinding with the largest quotas, and opens a ServiceHost
 * for AldeRel on the configured host and port, keeping it in the host field. OnStop closes and
 * clears that host. Main hands a new instance to ServiceBase.Run, which drives those two calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceProcess;

namespace AldeRel
{
    // The Windows service (under Mono: mono-service --no-daemon AldeRel.exe) that hosts AldeRel
    // over SOAP at http://HostName:portnumber/ as set in AndroidImportConfig.xml.
    public class EN_EAndroidTransfer : ServiceBase
    {
        /// <summary>
        /// Set by OnStart and cleared by OnStop. It is null while the service is stopped or if
        /// OnStart threw before creating it.
        /// </summary>
        private ServiceHost host;

        public EN_EAndroidTransfer()
        {
            this.ServiceName = "EN_EAndroidTransfer";
        }

        protected override void OnStart(string[] args)
        {
            string settingsdir, hostname, filepath, url;
            int port;
            Dictionary<string, WAlreRoServer> servers;
            // ReadConfig returns false when the file is missing or unreadable. Throwing here ends
            // OnStart before any host is built or opened.
            if (!MainMod.ReadConfig(out settingsdir, out hostname, out port, out filepath, out url, out servers))
            {
                throw new Exception(string.Format("Can't read {0}\\AndroidImportConfig.xml", settingsdir));
            }

            // Large quotas so that whole files pass as Base64 strings and byte arrays.
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;

            // The endpoint added next has an empty relative address, so clients reach the contract
            // at this base address itself.
            host = new ServiceHost(typeof(AldeRel), new Uri(string.Format("http://{0}:{1}/", hostname, port)));
            host.AddServiceEndpoint(typeof(EN_IAndroidImport), binding, "");
            host.Open();
        }

        protected override void OnStop()
        {
            // OnStop can run without a successful OnStart, so host may be null. Clearing it lets a
            // later OnStart create a fresh host.
            if (host != null)
            {
                host.Close();
                host = null;
            }
        }

        static void Main()
        {
            ServiceBase.Run(new EN_EAndroidTransfer());
        }
    }
}
