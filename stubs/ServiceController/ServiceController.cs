// Stand-in for the Windows service manager's ServiceController (System.ServiceProcess), which Mono does not
// implement on Linux. Built into the config tool only when the build is not on Windows. It drives the service
// the README's way: mono-service with the lock file <temp folder>/<ServiceName>.lock, which holds the service's process id.
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int sig);

        private const int SIGTERM = 15;

        public string ServiceName { get; set; } = "";

        private string LockFile
        {
            get
            {
                if (string.IsNullOrEmpty(ServiceName)) throw new InvalidOperationException("Service name is empty.");
                return Path.Combine(Path.GetTempPath(), ServiceName + ".lock");
            }
        }

        // The process id the lock file holds, or 0 when no service process lives.
        private int ServicePid()
        {
            int pid;
            try
            {
                if (!int.TryParse(File.ReadAllText(LockFile).Trim(), out pid)) return 0;
            }
            catch (IOException) { return 0; }
            catch (UnauthorizedAccessException) { return 0; }
            return pid > 0 && kill(pid, 0) == 0 ? pid : 0;
        }

        public ServiceControllerStatus Status
        {
            get { return ServicePid() != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        // Status is read anew on every call, so there is nothing to refresh.
        public void Refresh()
        {
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException(string.Format("An instance of the service {0} is already running.", ServiceName));
            // mono-service refuses to start while a lock file is left by a service that died without removing it.
            File.Delete(LockFile);
            string dir = Path.GetDirectoryName(typeof(ServiceController).Assembly.Location);
            var psi = new ProcessStartInfo("mono-service", string.Format("-l:\"{0}\" -d:\"{1}\" AldeRel.exe", LockFile, dir)) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                // Without --no-daemon mono-service returns at once and the service goes on in the background.
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(string.Format("Cannot start service {0}: mono-service exited with {1}.", ServiceName, p.ExitCode));
            }
        }

        public void Stop()
        {
            int pid = ServicePid();
            if (pid == 0 || kill(pid, SIGTERM) != 0)
                throw new InvalidOperationException(string.Format("Cannot stop service {0}: it is not running.", ServiceName));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }
    }
}
