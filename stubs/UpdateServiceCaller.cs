// Stand-in for the troubleshooter's auto-update service, which this machine lacks. As the service
// does, it runs the given file with its parameters, waits for it to end and reports the result
// and the exit code; there are no user sessions here, so the session id is not used.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update
{
    public static class UpdateServiceCaller
    {
        /// <summary>
        /// Asks the service to run the file; the first item tells whether the service answered.
        /// </summary>
        public static Task<(bool, RunApplicationResult)> TryInvokeAsync(string file, string parameters, int sessionId)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var process = Process.Start(new ProcessStartInfo(file, parameters) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(file) }))
                    {
                        process.WaitForExit();
                        var result = process.ExitCode == 0 ? RunApplicationResult.ExecuteApplicationResult.Success : RunApplicationResult.ExecuteApplicationResult.ApplicationFailed;
                        return (true, new RunApplicationResult(result, process.ExitCode, null));
                    }
                }
                catch (Exception e)
                {
                    return (true, new RunApplicationResult(RunApplicationResult.ExecuteApplicationResult.UnknownError, 0, e));
                }
            });
        }
    }

    public sealed class RunApplicationResult
    {
        public enum ExecuteApplicationResult
        {
            Success,
            UnknownError,
            ApplicationFailed
        }

        public RunApplicationResult(ExecuteApplicationResult executionResult, int exitCode, Exception error)
        {
            ExecutionResult = executionResult;
            ExitCode = exitCode;
            Error = error;
        }

        public ExecuteApplicationResult ExecutionResult { get; }

        public int ExitCode { get; }

        public Exception Error { get; }
    }
}
