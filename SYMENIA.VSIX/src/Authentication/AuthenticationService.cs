/*
 * Logs in to a Sitecore environment by running the `dotnet sitecore login` command in a hidden
 * child process. Both public methods build an argument string inside a thread-pool task, quoting
 * the tokens with QuoteArgument, and pass it to RunProcess. RunProcess starts the process in the
 * package's configured Sitecore root folder, streams stdout and stderr to the logger, and kills
 * the process once more than 15 seconds have passed. Any exception thrown while starting or
 * waiting is rethrown as an ApplicationException that names the environment.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using Sitecore.DevEx.Client.Tasks;
using SYMENIA.VSIX.Contracts;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Log entries are written under the AuthenticationService category.
        /// </summary>
        public AuthenticationService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<AuthenticationService>();
        }

        public Task AuthenticateEnvironmentAsync(string endpoint)
        {
            // The work runs on a thread-pool task because RunProcess blocks in a sleep loop until
            // the CLI exits; the returned task completes when that loop ends, or faults with
            // RunProcess's exception.
            return Task.Run(() =>
            {
                // Only the environment name is quoted; for example an endpoint of dev env becomes
                // sitecore login -n "dev env".
                string args = "sitecore login -n " + QuoteArgument(endpoint);
                RunProcess(args, endpoint);
            });
        }
        public Task AuthenticateEnvironmentAsync(LoginTaskOptions options)
        {
            return Task.Run(() =>
            {
                // Tokens are kept separate so that each one is quoted on its own at the end.
                // EnvironmentName and Cm are always sent; the other options are sent only when
                // set.
                var argsList = new System.Collections.Generic.List<string>
                {
                    "sitecore",
                    "login",
                    "-n",
                    options.EnvironmentName,
                    "--cm",
                    options.Cm.ToString()
                };

                if (options.Authority != null)
                {
                    argsList.Add("--auth");
                    argsList.Add(options.Authority.ToString());
                }
                if (options.Ref != null)
                {
                    argsList.Add("--ref");
                    argsList.Add(options.Ref);
                }
                // A null or false AllowWrite adds nothing; true adds the flag followed by the
                // bool's text form, True.
                if (options.AllowWrite.HasValue)
                {
                    if (options.AllowWrite.Value)
                    {
                        argsList.Add("--allow-write");
                        argsList.Add(options.AllowWrite.ToString());
                    }
                }
                // Client id and secret are sent only inside the client-credentials branch, and
                // each only when it is not blank.
                if (options.ClientCredentials.HasValue)
                {
                    if (options.ClientCredentials.Value)
                    {
                        argsList.Add("--client-credentials");
                        argsList.Add(options.ClientCredentials.ToString());

                        if (!string.IsNullOrWhiteSpace(options.ClientId))
                        {
                            argsList.AddRange(new[] { "--client-id", $"{options.ClientId}" });
                        }

                        if (!string.IsNullOrWhiteSpace(options.ClientSecret))
                        {
                            argsList.AddRange(new[] { "--client-secret", $"{options.ClientSecret}" });
                        }

                    }
                }
                // Quoting every token keeps a value with spaces or quotes as one argument; for
                // example a"b is passed as "a\"b".
                RunProcess(string.Join(" ", argsList.Select(QuoteArgument)), options.EnvironmentName);
            });
        }

        /// <summary>
        /// Produces a token that Windows command-line parsing splits back into the exact value. An
        /// empty value becomes "" so the argument isn't dropped, and a value with no space, tab,
        /// newline, vertical tab or quote is returned unchanged.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }

            if (value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }

            var builder = new StringBuilder("\"");
            // Backslashes are counted rather than copied because their meaning depends on what
            // follows them: they are literal unless they come right before a quote.
            var backslashes = 0;
            foreach (var ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    // Before a quote, each pending backslash is doubled and one more backslash
                    // escapes the quote, so one backslash followed by a quote becomes three
                    // backslashes and the quote.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Anywhere else, pending backslashes are copied as they are; for example C:\x
                    // y gives "C:\x y".
                    builder.Append('\\', backslashes);
                }

                builder.Append(ch);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they don't escape the closing quote; for example
            // a b\ becomes "a b\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private void RunProcess(string args, string endpointName)
        {

            // The service is resolved from the package container on each call, and its
            // SitecoreConfigurationRootPath becomes the working directory the CLI runs in.
            var service = SVSVSIXPackage.Container.GetService<ISVSService>();
            // dotnet with arguments that begin with sitecore runs the Sitecore CLI tool. The
            // process shows no window and no error dialog, and all three streams are redirected so
            // its output can be captured.
            var startInfo = new ProcessStartInfo()
            {
                Arguments = args,
                CreateNoWindow = true,
                ErrorDialog = false,
                FileName = "dotnet",
                LoadUserProfile = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = service.SitecoreConfigurationRootPath,
                UseShellExecute = false
            };

            using (var process = new Process() { StartInfo = startInfo })
            {
                try
                {
                    // The handlers are attached before Start so that no line is missed; a null
                    // Data marks the end of a stream and is skipped.
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            _logger.LogInformation(e.Data);
                        }
                    };

                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            _logger.LogError(e.Data);
                        }
                    };

                    process.Start();
                    // Asynchronous reads can begin only after Start, and draining both streams
                    // keeps the child process from blocking on a full pipe.
                    process.BeginErrorReadLine();
                    process.BeginOutputReadLine();

                    // The loop polls every 100 ms. Once more than 15 seconds have passed since the
                    // start, the process is killed, and the loop keeps polling until HasExited
                    // turns true.
                    var startTime = DateTime.Now;
                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);

                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 15)
                        {
                            process.Kill();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception, including dotnet failing to start, is wrapped with the
                    // environment name and install guidance; the original is kept as the inner
                    // exception.
                    throw new ApplicationException("Execution of login command 'sitecore login -n " + endpointName + "' failed.\nPlease verify that the developer tools are installed.\nThe tools can be installed with the command: dotnet tool install -g sitecore.cli --add-source [url to tool feed]", ex);
                }
            }
        }
    }
}
