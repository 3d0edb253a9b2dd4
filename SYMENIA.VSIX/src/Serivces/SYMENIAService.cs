/*
 * Connects the extension to a Sitecore project rooted at one folder. It reads sitecore.json and
 * the module serialization settings, finds and runs sync commands between a Sitecore environment
 * and the files, validates files offline, and runs the "dotnet sitecore" CLI for login, publish
 * and push. Every configuration read goes back to disk on each call instead of caching. Command
 * discovery that fails authentication runs the CLI login once and then retries. A background watch
 * runs through one lock-guarded task and canceller pair, which Dispose stops after raising
 * ServiceDisposing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.PermissiveParser.Models;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.PermissiveParser.Models;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.Serivces
{
    internal class SYMENIAService : ISVSService, IDisposable
    {
        /// <summary>
        /// Folder that holds sitecore.json. It is also the working directory of each CLI process
        /// and the Config value passed to the watch task.
        /// </summary>
        private string _sitecoreConfigRootPath;
        private ILoggerFactory _loggerFactory;
        private ILogger _logger;
        private IRootConfigurationManager _rootConfigurationManager;
        private ISerializationModuleConfigurationManager _serializationConfigurationManager;
        private ITreeSyncOperationFactory _treeSyncFactory;
        private IExternalPackageResolver _externalPackageResolver;
        private ILogger<ModuleGlobResolver> _moduleGlobResolverLogger;
        private ISVSConfigurationParser<VSIXRootConfig> _sicConfigurationParser;

        /// <summary>
        /// Taken whenever the watch task and canceller pair is created, cleared or disposed,
        /// whether by the start path, the task's own cleanup or the stop path.
        /// </summary>
        private object _backgroundWatchTaskLock = new object();

        /// <summary>
        /// Null while no watch runs. BackgroundWatch(true) sets it, and it goes back to null in the
        /// task's finally block or in BackgroundWatch(false).
        /// </summary>
        private Task _backgroundWatchTask;
        /// <summary>
        /// Its token goes to the watch task, so cancelling this source is how a running watch is
        /// asked to stop.
        /// </summary>
        private CancellationTokenSource _backgroundWatchTaskCanceller;
        private WatchTask _watchTask;

        public SYMENIAService(
            string sitecoreConfigRootPath,
            ILoggerFactory loggerFactory,
            IRootConfigurationManager rootConfigurationManager,
            ISerializationModuleConfigurationManager serializationConfigurationManager,
            ITreeSyncOperationFactory treeSyncFactory,
            ISVSConfigurationParser<VSIXRootConfig> sicConfigurationParser,
            IExternalPackageResolver externalPackageResolver,
            WatchTask watchTask)
        {
            _sitecoreConfigRootPath = sitecoreConfigRootPath;
            _loggerFactory = loggerFactory;
            _logger = _loggerFactory.CreateLogger<SYMENIAService>();
            // Created once and reused by the ModuleGlobResolver that each configuration read
            // builds afresh.
            _moduleGlobResolverLogger = _loggerFactory.CreateLogger<ModuleGlobResolver>();
            _logger.LogInformation(Resources.FoundSitecoreJSON, _sitecoreConfigRootPath);

            _rootConfigurationManager = rootConfigurationManager;
            _serializationConfigurationManager = serializationConfigurationManager;
            _treeSyncFactory = treeSyncFactory;
            _sicConfigurationParser = sicConfigurationParser;
            _externalPackageResolver = externalPackageResolver;
            _watchTask = watchTask;
        }

        public string SitecoreConfigurationRootPath
        {
            get
            {
                return _sitecoreConfigRootPath;
            }
        }

        public async Task<SYMENIAConfiguration> GetConfigurationAsync(bool getSerializationConfiguration = false)
        {
            try
            {
                var symeniaConfig = new SYMENIAConfiguration();
                // The parser is initialized again on every call, and its RootConfiguration is
                // stored next to the one the Sitecore configuration manager reads.
                _sicConfigurationParser.Initialize(_sitecoreConfigRootPath);
                symeniaConfig.PPRootConfiguration = _sicConfigurationParser.RootConfiguration;
                // sitecore.json is read again on every call, so edits on disk show up without
                // recreating the service.
                symeniaConfig.RootConfiguration = await _rootConfigurationManager.ReadRootConfiguration(Path.Combine(_sitecoreConfigRootPath, "sitecore.json")).ConfigureAwait(false);
                // Module configurations are resolved only when asked for; otherwise
                // SerializationModuleConfigurations keeps its default value.
                if (getSerializationConfiguration)
                {
                    symeniaConfig.SerializationModuleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(symeniaConfig.RootConfiguration, new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver)).ConfigureAwait(false);
                }
                return symeniaConfig;
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown unchanged, so callers still see the original
                // exception type and stack.
                _logger.LogError(ex, Resources.Exception_GettingSYMENIAConfiguration);
                throw;
            }
        }

        public void WriteModuleConfiguration(VSIXModuleConfig module)
        {
            // A module with no parsed object is skipped silently, and its file is not touched.
            if (module.FullyParsedObject != null)
            {
                // FileMode.Create truncates any existing file, so the whole module file is
                // replaced by the indented JSON of FullyParsedObject.
                using (var fs = new FileStream(module.ParsedFilePath, FileMode.Create, FileAccess.Write))
                using (StreamWriter streamWriter = new StreamWriter(fs))
                using (var writer =
                       new Newtonsoft.Json.JsonTextWriter(streamWriter) { Formatting = Newtonsoft.Json.Formatting.Indented })
                {
                    module.FullyParsedObject.WriteTo(writer);
                   
                }
            }
        }

        public async Task WriteRootConfigurationAsync(RootConfiguration root)
        {

            await _rootConfigurationManager.SaveRootConfiguration(root).ConfigureAwait(true);
        }

        public Task<IEnumerable<ExecutableCommandBuilderResult>> DiscoverSyncCommandsAsync(SyncTaskOptions options)
        {
            // Only one login and retry is allowed. The recursive call passes false, so a second
            // authentication failure is not retried.
            return DiscoverSyncCommandsAsync(options, true);
        }

        private async Task<IEnumerable<ExecutableCommandBuilderResult>> DiscoverSyncCommandsAsync(SyncTaskOptions options, bool retryAfterLogin)
        {
            var rootConfiguration = await _rootConfigurationManager.ReadRootConfiguration(Path.Combine(_sitecoreConfigRootPath, "sitecore.json")).ConfigureAwait(true);
            var serializationConfiguration = await _serializationConfigurationManager.ReadSerializationConfiguration(
                               rootConfiguration,
                               new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver), options.Include, options.Exclude)
                           .ConfigureAwait(true);

            EnvironmentConfiguration environmentConfiguration;

            // A null EnvironmentName falls back to "default". An unknown name throws here, before
            // the try block, so it is neither logged nor retried.
            if (!rootConfiguration.Environments.TryGetValue(options.EnvironmentName ?? "default", out environmentConfiguration))
            {
                throw new

                    InvalidOperationException($"Endpoint {options.EnvironmentName} was not defined. Please create the endpoint in the configuration management tool.");
            }
            try
            {
                var discoveredCommands = new List<ExecutableCommandBuilderResult>();

                // Operations are created inside the try, so an authentication failure at this
                // point also triggers the login retry.
                var operations = this._treeSyncFactory.CreateBetweenSitecoreAndFiles(
                    environmentConfiguration,
                    serializationConfiguration,
                    options.Direction,
                    options.UseDebugSignatures);

                foreach (var operation in operations)
                {
                    // Each operation is initialized before its commands are discovered. Operations
                    // are handled one after another, and the results keep their order.
                    await operation.Initialize(options.CancellationToken).ConfigureAwait(true);

                    var commandBuilderResults = await operation.DiscoverCommands(false, options.CancellationToken).ConfigureAwait(true);

                    // Each command is paired with the operation that produced it, so a caller can
                    // pass both back to ExecuteCommandsAsync.
                    discoveredCommands.AddRange(commandBuilderResults.Select(cbr => new ExecutableCommandBuilderResult() { CommandBuilderResult = cbr, Operation = operation }));
                }

                return discoveredCommands;
            }
            catch (NotAuthenticatedException authEx) when (retryAfterLogin)
            {
                // try to connect to serialization service
                await AuthenticateEnvironmentAsync(environmentConfiguration.Name).ConfigureAwait(true);
                // try executing the command again after the authentication succeeded
                return await DiscoverSyncCommandsAsync(options, false).ConfigureAwait(true);
            }
            catch (AggregateException aggregateEx)
            {
                // An inner NotAuthenticatedException inside an AggregateException triggers the
                // same single login and retry as the catch above.
                if (aggregateEx.InnerExceptions
                    .Where(e => e is NotAuthenticatedException)
                    .Any() && retryAfterLogin)
                {
                    // try to connect to serialization service
                    await AuthenticateEnvironmentAsync(environmentConfiguration.Name).ConfigureAwait(true);
                    // try executing the command again after the authentication succeeded
                    return await DiscoverSyncCommandsAsync(options, false).ConfigureAwait(true);
                }
                // Rethrowing from this catch bypasses the general catch below, so aggregate
                // failures that are not retried are not logged here.
                throw;

            }
            catch (Exception ex)
            {
                // Catches every other failure, including a NotAuthenticatedException on the retry
                // pass, where the filter above is false.
                _logger.LogError(ex, "Sync operation with Sitecore failed");
                throw;
            }

        }

        public async Task ExecuteCommandsAsync(TreeSyncOperation operation, IEnumerable<IItemCommand> commands)
        {
            // The commands are copied into a queue in enumeration order, which is the order the
            // operation receives them.
            await operation.ExecuteCommands(new Queue<IItemCommand>(commands)).ConfigureAwait(true);
        }

        public Task<List<string>> PublishEnvironment(string environmentName)
        {
            // The environment name is quoted, so a name with spaces or quotes reaches the CLI as
            // one argument.
            return ExecuteCommand("publish -n " + QuoteArgument(environmentName) + " -v");
        }
        public Task<List<string>> ValidateInstanceConfigurationAsync()
        {
            return ExecuteCommand("sic push -w");
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes it so the child process parses it back as the
        /// same single argument; null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Backslashes directly before a quote are doubled and the quote is escaped. For
            // example, a"b becomes a\"b, and a\"b becomes a\\\"b.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so they cannot escape the closing quote. For
            // example, c:\dir\ ends up as "c:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        private Task<List<string>> ExecuteCommand(string sitecoreCommand)
        {
            // Runs "dotnet sitecore <command>" on a thread-pool thread in the project folder. It
            // returns the lines from stdout and stderr in one list, in the order the handlers
            // receive them, and logs stdout as information and stderr as errors.
            return Task.Run(() =>
            {
                List<string> results = new List<string>();
                var commandProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        Arguments = "sitecore " + sitecoreCommand,
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        FileName = "dotnet",
                        LoadUserProfile = true,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = _sitecoreConfigRootPath,
                        UseShellExecute = false
                    }
                };

                // The using disposes the Process whether the run returns or throws.
                using (commandProcess)
                {
                    try
                    {
                        commandProcess.OutputDataReceived += (sender, e) =>
                        {
                            // Data is null when the stream closes, so that event adds nothing.
                            if (e.Data != null)
                            {
                                _logger.LogInformation(e.Data);
                                results.Add(e.Data);
                            }
                        };

                        commandProcess.ErrorDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogError(e.Data);
                                results.Add(e.Data);
                            }
                        };
                        commandProcess.Start();

                        // Both streams are read asynchronously after Start. This keeps a full
                        // buffer on one stream from stalling the child while the other is being
                        // read.
                        commandProcess.BeginErrorReadLine();
                        commandProcess.BeginOutputReadLine();

                        var start = DateTime.Now;
                        while (!commandProcess.HasExited)
                        {
                            // if the process takes longer than 15 seconds, kill it
                            // this can happen when the process is waiting for the user
                            // to authentication to get a token
                            System.Threading.Thread.Sleep(100);
                            // Kill is called once 15 seconds pass, but the loop ends only when
                            // HasExited becomes true. Until then, later polls may call Kill again.
                            if (DateTime.Now.Subtract(start).TotalSeconds > 15)
                            {
                                commandProcess.Kill();
                            }
                        }

                        // The handlers can still deliver buffered lines after the process exits;
                        // this pause lets them add those lines before the list is returned.
                        Thread.Sleep(200);

                        return results;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from starting or controlling the process is wrapped with
                        // install guidance, and the original is kept as the inner exception.
                        throw new ApplicationException("Execution of login command '" + sitecoreCommand + "' failed.\nPlease verify that the developer tools are installed.\n" +
                            "The tools can be installed with the command: dotnet tool install -g sitecore.cli --add-source [url to tool feed]", ex);
                    }
                }
            });
        }

        public Task AuthenticateEnvironmentAsync(string endpoint)
        {

            // Handles the process the same way as ExecuteCommand but runs "sitecore login" and
            // only logs the output. The task completes when the process exits or is killed after
            // 15 seconds. A killed login does not throw, so a caller's retry goes ahead with
            // whatever token state exists.
            return Task.Run(() =>
            {
                var commandProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        Arguments = "sitecore login -n " + QuoteArgument(endpoint),
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        FileName = "dotnet",
                        LoadUserProfile = true,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = _sitecoreConfigRootPath,
                        UseShellExecute = false
                    }
                };

                using (commandProcess)
                {
                    try
                    {

                        commandProcess.OutputDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogInformation(e.Data);
                            }
                        };
                        commandProcess.ErrorDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogError(e.Data);
                            }
                        };
                        commandProcess.Start();

                        commandProcess.BeginErrorReadLine();
                        commandProcess.BeginOutputReadLine();

                        var start = DateTime.Now;
                        while (!commandProcess.HasExited)
                        {
                            // if the process takes longer than 15 seconds, kill it
                            // this can happen when the process is waiting for the user
                            // to authentication to get a token
                            System.Threading.Thread.Sleep(100);
                            if (DateTime.Now.Subtract(start).TotalSeconds > 15)
                            {
                                commandProcess.Kill();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Execution of login command 'sitecore login -n " + endpoint + "' failed.\nPlease verify that the developer tools are installed.\n" +
                            "The tools can be installed with the command: dotnet tool install -g sitecore.cli --add-source [url to tool feed]", ex);
                    }
                }
            });
        }

        public async Task<bool> ValidateSerializationConfigurationAsync(ValidateTaskOptions options)
        {
            var rootConfiguration = await _rootConfigurationManager
                .ReadRootConfiguration(Path.Combine(_sitecoreConfigRootPath, "sitecore.json")).ConfigureAwait(true);

            var serializationConfiguration = await _serializationConfigurationManager.ReadSerializationConfiguration(
                rootConfiguration,
                new ModuleGlobResolver(this._moduleGlobResolverLogger, this._externalPackageResolver), options.Include, options.Exclude).ConfigureAwait(true);

            // These operations use the files only, so validation needs no environment and no
            // login.
            var operations = _treeSyncFactory.CreateWithFilesOnly(serializationConfiguration);

            var executor = new TreeSyncOperationExecutor(_loggerFactory);

            bool overallResult = true;

            // Every operation is validated, even after one fails. The result is true only if each
            // one passes, and it is also true when there are no operations. options.Fix is passed
            // to each validation.
            foreach (var operation in operations)
            {               
                if (!await executor.ExecuteTreeSyncOperationValidation(operation,options.Fix).ConfigureAwait(true))
                {
                    overallResult = false;
                }
            }

            return overallResult;
        }

        public void Dispose()
        {
            // Subscribers are notified before the watch is stopped.
            this.ServiceDisposing?.Invoke(this, new EventArgs());

            // When no watch is running, the stop branch does nothing.
            this.BackgroundWatch(false, null);
        }

        public event EventHandler ServiceDisposing;

        public void UpdateResource(string physicalPath, JObject updatedResource)
        {
            using (var fs = new FileStream(physicalPath, FileMode.Create, FileAccess.Write))
            using (StreamWriter streamWriter = new StreamWriter(fs))
            using (var writer =
                   new Newtonsoft.Json.JsonTextWriter(streamWriter) { Formatting = Newtonsoft.Json.Formatting.Indented })
            {
                updatedResource.WriteTo(writer);
            }
        }

        public void BackgroundWatch(bool enableWatch, Action watcherShutdown)
        {
            if (enableWatch)
            {
                // A running watch is stopped first, so this path keeps only one watch task at a
                // time. The stop branch ignores watcherShutdown; the old task's finally block
                // calls the callback it captured when it started.
                if (this._backgroundWatchTask != null)
                {
                    this.BackgroundWatch(false, watcherShutdown);
                }

                lock (_backgroundWatchTaskLock)
                {
                    // Each run gets a new canceller, and the task reads its token when it builds
                    // the watch options.
                    _backgroundWatchTaskCanceller = new CancellationTokenSource();
                    _backgroundWatchTask = Task.Run(async () =>
                    {
                        try
                        {
                            _logger.LogInformation("Watch enabled");

                            await this._watchTask.Execute(new WatchTaskOptions
                            {
                                AllowFileChanges = false,
                                CancellationToken = _backgroundWatchTaskCanceller.Token,
                                SkipPull = false,
                                Config = this._sitecoreConfigRootPath
                            }).ConfigureAwait(false);
                        }
                        catch (TaskCanceledException)
                        {
                            // Cancellation through the token is the normal way a watch stops, so
                            // it is only logged.
                            _logger.LogInformation("Watch disabled");
                        }
                        catch (Exception ex)
                        {
                            // Other failures go to the IVSIXService from the package container and
                            // are not propagated out of the task.
                            SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().HandleError(ex, "Background serialization watcher failed");
                        }
                        finally
                        {
                            // Cleanup runs under the lock so it cannot interleave with a start or
                            // stop that is replacing the pair. The shutdown callback is called
                            // while the lock is still held.
                            lock (_backgroundWatchTaskLock)
                            {
                                this._backgroundWatchTaskCanceller.Dispose();

                                this._backgroundWatchTask = null;
                                this._backgroundWatchTaskCanceller = null;

                                watcherShutdown?.Invoke();
                            }
                        }
                    });
                }
            }
            else
            {
                if (_backgroundWatchTaskCanceller != null)
                {
                    // Cancel and Wait run outside the lock. This lets the task's finally block
                    // take the lock and clear the fields while this thread waits.
                    _backgroundWatchTaskCanceller.Cancel();
                    // Waits at most 2 seconds. If the task is still running, it is not disposed
                    // below, because a running Task cannot be disposed.
                    _backgroundWatchTask.Wait(2000);

                    lock (_backgroundWatchTaskLock)
                    {
                        // The task may already have cleared the fields itself, so both are
                        // null-checked. A task that has not finished within the wait is only
                        // dropped, not disposed.
                        if (_backgroundWatchTask != null && _backgroundWatchTask.IsCompleted)
                        {
                            _backgroundWatchTask.Dispose();
                        }
                        // Disposing a CancellationTokenSource more than once is allowed, so a
                        // dispose already done in the task's finally block does no harm here.
                        _backgroundWatchTaskCanceller?.Dispose();

                        _backgroundWatchTaskCanceller = null;
                        _backgroundWatchTask = null;
                    }
                }
            }
        }
    }
}
