/*
 * Launches a product's executable, or reuses an already running instance, and hands back the
 * running process as a task. An existing process with the expected name is returned at once.
 * Otherwise the executable is started on a pool thread. If the started process is not the target,
 * the thread polls by name until the target appears or the timeout passes. Start failures for a
 * missing file or denied access are rethrown as the matching .NET exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Brarovo.Deployment
{
    public class ExecutableProductComponent : CommonProductComponent, IExecutableProductComponent
    {
        /// <summary>
        /// Together with the probe interval, this allows about 40 lookups by name before giving up.
        /// </summary>
        const long TimeoutMilliseconds = 10000;
        const int ProbeIntervalMilliseconds = 250;
        const string ComponentNeverExecutedFormat = "{0} has never been executed.";
        
        readonly string executable;
        readonly string processName;

        static class NativeErrors
        {
            public const int ERROR_FILE_NOT_FOUND = 2;
            public const int ERROR_PATH_NOT_FOUND = 3;
            public const int ERROR_ACCESS_DENIED = 5;
        }

        /// <summary>
        /// processName defaults to the executable's file name without extension, so "bin\Tool.exe"
        /// is looked up as "Tool".
        /// </summary>
        public ExecutableProductComponent(IProductDeployment parent, string subfolder, string subkey, string executable, string processName = null) : base(parent, subfolder, subkey) {
            if (string.IsNullOrEmpty(executable)) {
                throw new ArgumentException(nameof(executable));
            }
            if (string.IsNullOrEmpty(processName)) {
                processName = Path.GetFileNameWithoutExtension(executable);
            }
            this.executable = executable;
            this.processName = processName;
        }

        public string ExecutableFilePath { get { return Path.Combine(InstallPath, executable); } }

        public Task<Process> Execute() {
            // Any running process with that name counts, even one started from a different
            // install.
            Process result = Process.GetProcessesByName(processName).FirstOrDefault();
            if (result != null) {
                return Task.FromResult(result);
            }
            // Starting and polling block, so they run on a pool thread and the caller receives the
            // task immediately.
            return Task.Run(() => {
                var startInfo = new ProcessStartInfo(ExecutableFilePath) {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WorkingDirectory = InstallPath
                };

                Process process = null;
                try {
                    process = Process.Start(startInfo);
                } catch (System.ComponentModel.Win32Exception ex) {
                    // Native error 2 becomes FileNotFoundException and 5 becomes
                    // UnauthorizedAccessException. Any other code rethrows the original
                    // Win32Exception with its stack intact.
                    switch (ex.NativeErrorCode) {
                    case NativeErrors.ERROR_FILE_NOT_FOUND:
                        throw new FileNotFoundException(ex.Message, ExecutableFilePath, ex);
                    case NativeErrors.ERROR_ACCESS_DENIED:
                       throw new UnauthorizedAccessException(string.Format("Access to the path '{0}' is denied.", ExecutableFilePath), ex);
                    default:
                        throw;
                    }
                }

                if (process != null) {
                    // The started process can have a different name, for example a launcher, or
                    // have already exited, so that its name can't be read. In that case it is
                    // disposed, and the target is found by name below.
                    bool isTarget;
                    try { isTarget = process.ProcessName.Equals(processName, StringComparison.InvariantCultureIgnoreCase); }
                    catch (InvalidOperationException) { isTarget = false; }
                    if (isTarget) {
                        return process;
                    }
                    using (process) {} // process disposed, dismiss it to get a valid one by name later
                }

                // wait for process and return a valid one
                Stopwatch timer = Stopwatch.StartNew();
                // Probes at least once, even if the timer has already expired.
                do {
                    process = Process.GetProcessesByName(processName).FirstOrDefault();
                    if (process != null) {
                    	return process;
                    }
                    Task.Delay(ProbeIntervalMilliseconds).Wait();
                } while (timer.ElapsedMilliseconds < TimeoutMilliseconds);

                // Reached only when no process with the name appeared within the timeout, which
                // faults the returned task.
                throw new InvalidOperationException(string.Format(ComponentNeverExecutedFormat, processName));
            });
        }
    }
}
