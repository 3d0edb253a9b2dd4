/*
 * Base class for MSBuild tasks that drive the Sitecore serialization client. The client runs
 * either as an external "dotnet" process (BuildParameterString, then ExecuteSICCommand) or
 * in-process through the shared container (ExecuteClientTask). Both start from the sitecore.json
 * root, found by walking up from ProjectDirectory. ExecuteClientTask runs the client work on the
 * thread pool while the calling thread writes queued log entries. MSBuild's Cancel reaches the
 * work through a token source held in a field.
 */
namespace SYMENIA.BuildComponents
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Build.Framework;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using SYMENIA.BuildComponents.Logging;

    public abstract class SitecoreCommandLineTaskBase : Microsoft.Build.Utilities.Task, ICancelableTask
    {
        /// <summary>
        /// Set by ExecuteClientTask for one run; Cancel does nothing while it is null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        [Required]
        public string ProjectDirectory { get; set; }

        /// <summary>
        /// Zero, the default, becomes 100 seconds in ExecuteSICCommand and is stored back here.
        /// </summary>
        public int CommandTimeoutSeconds { get; set; }

        #region Protected methods

        /// <summary>
        /// For command "ser push", root C:\repo and extra "-n dev" this yields "&lt;tool&gt;" ser
        /// push --config "C:\repo" -n dev, the arguments passed to dotnet.
        /// </summary>
        protected virtual StringBuilder BuildParameterString(string sicRootPath, string sicCommand, string additionalCommands)
        {
            var sicPath = GetClientToolPath();

            var commandParameters = new StringBuilder("\"" + sicPath + "\" " + sicCommand);

            commandParameters.Append(" --config \"" + sicRootPath + "\" ");
            commandParameters.Append(additionalCommands);
            return commandParameters;
        }

        public void Cancel() => _cancellationTokenSource?.Cancel();

        protected static string GetClientToolPath() => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"client\sitecore.cli.dll");

        /// <summary>
        /// Walks up until a directory holding sitecore.json is found. From C:\repo\src\Web with the
        /// file in C:\repo, it checks Web, then src, then returns C:\repo. It returns null at the
        /// drive root or for an empty path.
        /// </summary>
        protected string FindSICRoot(string currentDirectory)
        {
            if (string.IsNullOrEmpty(currentDirectory))
            {
                return null;
            }

            if (File.Exists(Path.Combine(currentDirectory, "sitecore.json")))
            {
                return currentDirectory;
            }

            var directoryInfo = Directory.GetParent(currentDirectory);
            if (directoryInfo == null)
            {
                return null;
            }

            return FindSICRoot(directoryInfo.FullName);
        }

        protected bool ExecuteSICCommand(StringBuilder commandParameters, string workingDirectory)
        {
            if (commandParameters == null)
            {
                throw new ArgumentNullException(nameof(commandParameters));
            }

            Log.LogMessage(MessageImportance.Low, "Executing command: dotnet " + commandParameters);
            using (var clientProcess = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    Arguments = commandParameters.ToString(),
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    FileName = "dotnet",
                    LoadUserProfile = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false
                }
            })
            {
                var errorData = new StringBuilder();

                // Standard output goes straight to the log as it arrives; non-empty standard error
                // lines are gathered and logged as one error after the wait.
                clientProcess.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        Log.LogMessage(MessageImportance.Normal, e.Data);
                    }
                };

                clientProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        errorData.AppendLine(e.Data);
                    }
                };

                clientProcess.Start();
                clientProcess.BeginOutputReadLine();
                clientProcess.BeginErrorReadLine();

                if (CommandTimeoutSeconds == 0)
                {
                    CommandTimeoutSeconds = 100;
                }

                // A process still running past the timeout is killed, and the command fails.
                var exited = clientProcess.WaitForExit(CommandTimeoutSeconds * 1000);
                if (!exited)
                {
                    clientProcess.Kill();
                    Log.LogError("Command timed out after " + CommandTimeoutSeconds + " seconds: dotnet " + commandParameters);
                }

                // The timed WaitForExit does not wait for the asynchronous readers, so this pause
                // lets lines still in flight reach the handlers before errorData is read.
                Thread.Sleep(100);

                // Standard error output is logged as an error but does not by itself make the
                // result false.
                if (errorData.Length > 0)
                {
                    Log.LogError(errorData.ToString());
                }

                // The short-circuit avoids reading ExitCode after a kill, when the process may not
                // have exited yet and the read would throw.
                if (!exited || clientProcess.ExitCode != 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The shared logger is rebound to this task's log before allocateClientTask resolves
        /// anything. The sitecore.json root is found before any work starts; if none is found, a
        /// DirectoryNotFoundException is thrown. Failure surfaces only as an exception.
        /// </summary>
        protected void ExecuteClientTask(Action allocateClientTask, Func<string, CancellationToken, Task> executeClientTask)
        {
            if (allocateClientTask == null)
            {
                throw new ArgumentNullException(nameof(allocateClientTask));
            }

            var buildTaskLoggerFactory = Services.Container.GetService<ILoggerFactory>() as BuildTaskLoggerFactory;
            var buildTaskLogger = buildTaskLoggerFactory.SetTaskLoggingHelper(Log);

            allocateClientTask.Invoke();

            var sicRootPath = FindSICRoot(ProjectDirectory) ?? throw new DirectoryNotFoundException(string.Format(Strings.CantFindSICRoot, ProjectDirectory));

            using (var completionEvent = new AutoResetEvent(false))
            using (var tokenSource = _cancellationTokenSource = new CancellationTokenSource())
            {
                // The work runs on the thread pool so this thread stays free to drain the log
                // queue; entries reach the task log only from this thread.
                var work = Task.Run(async () =>
                {
                    try
                    {
                        await executeClientTask.Invoke(sicRootPath, _cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Signalled in finally so the log loop ends even when the client task
                        // throws.
                        completionEvent.Set();
                    }
                });

                buildTaskLogger.ProcessLogMessages(completionEvent, _cancellationTokenSource.Token);
                // Rethrows the client task's own exception, which fails the calling task.
                work.GetAwaiter().GetResult();
            }
        }
        #endregion Protected methods
    }
}
