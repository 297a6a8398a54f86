// A stand-in for the Windows service control manager (SCM): the ServiceController that 002's
// WinServiceManager uses, linked into the Core build on non-Windows only. Declared in
// WinServiceManager's own namespace, so it is found before System.ServiceProcess.ServiceController.
// An installed service is an appSettings entry whose key is the service name and whose value is the
// path of its exe (relative to the folder of the program's config file). It is started with
// `mono-service -l:<temp folder>/<name>.lock -d:<exe folder> <exe>` and is Running while a process
// started with that -l: argument lives, as the SCM reports a stopping service until its process has
// ended. Stop sends it TERM; mono-service deletes the lock file when its Main ends, after the service's
// OnStop. On Windows the process then ends; under Mono it can stay, waiting at exit for a thread pool
// thread that is inside a call, so a process still there a few seconds after the lock file has gone is
// ended with KILL.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace NorsaVex.CVM.Common.Core.Tools
{
    public class ServiceController : IDisposable
    {
        private readonly string name;
        private readonly string exe;
        private readonly string lockFile;

        public ServiceController(string name)
        {
            this.name = name;
            exe = ConfigurationManager.AppSettings[name];
            lockFile = Path.Combine(Path.GetTempPath(), name + ".lock");
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (exe == null)
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                return ProcessId() != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            // mono-service refuses to start while a lock file is left over from a killed process.
            File.Delete(lockFile);
            var path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe));
            var arguments = string.Format("-l:\"{0}\" -d:\"{1}\" \"{2}\"", lockFile, Path.GetDirectoryName(path), path);
            using (var starter = Process.Start(new ProcessStartInfo("mono-service", arguments) { UseShellExecute = false }))
            {
                starter.WaitForExit();
            }
        }

        public void Stop()
        {
            var id = ProcessId();
            if (id == null)
                return;
            Signal("-TERM", id);
            new Thread(() =>
            {
                while (File.Exists(lockFile) && ProcessId() == id)
                    Thread.Sleep(100);
                Thread.Sleep(3000);
                if (ProcessId() == id)
                    Signal("-KILL", id);
            }) { IsBackground = true }.Start();
        }

        private static void Signal(string signal, string id)
        {
            using (var kill = Process.Start(new ProcessStartInfo("kill", signal + " " + id) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The id of a living process (a zombie counts as ended) started with this lock file, else null.
        /// </summary>
        private string ProcessId()
        {
            foreach (var folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (Array.IndexOf(File.ReadAllText(folder + "/cmdline").Split('\0'), "-l:" + lockFile) < 0)
                        continue;
                    var stat = File.ReadAllText(folder + "/stat");
                    if (stat.Substring(stat.LastIndexOf(')') + 2, 1) != "Z")
                        return Path.GetFileName(folder);
                }
                catch (Exception)
                {
                    // not a process, or it has ended meanwhile
                }
            }
            return null;
        }
    }
}
