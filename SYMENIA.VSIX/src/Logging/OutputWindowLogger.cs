/*
 * Writes log messages to a product-named pane of the Visual Studio Output window. The constructor
 * finds that pane, creating it if lookup fails. Log then blocks the caller while it switches to
 * the UI thread to write each message, any exception chain and a newline. Debug and Trace entries
 * are dropped there, since IsEnabled accepts every level, and Error or Critical entries bring the
 * pane to the front.
 */
using EnvDTE;
using Microsoft;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions.Internal;
using Microsoft.VisualStudio.Shell;
using System;

namespace SYMENIA.VSIX.Logging
{
    internal class OutputWindowLogger : ILogger
    {
        OutputWindowPane _outputWindowPane;
        SYMENIA.VSIX.Contracts.IVSIXService _vsixServices;
        /// <summary>
        /// Holds scopes pushed by BeginScope; Log does not read them.
        /// </summary>
        private IExternalScopeProvider _scopeProvider = new LoggerExternalScopeProvider();

        internal OutputWindowLogger(SYMENIA.VSIX.Contracts.IVSIXService vsixServices)
        {
            _vsixServices = vsixServices;

            // Blocks until the pane is looked up on the UI thread; if the Output window or its
            // OutputWindow object is not found, the pane stays null.
            ThreadHelper.JoinableTaskFactory.Run(async () =>
            { 
                // The Log function is not called on the UI thread. Marshall switch to UI thread.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                var windows = _vsixServices.GetDTE2().Windows;
                var outputWindowGuid = EnvDTE.Constants.vsWindowKindOutput;
                var txtWindow = windows.Item(outputWindowGuid);

                if (txtWindow != null)
                {
                    var asOutputWindow = txtWindow.Object as OutputWindow;
                    if (asOutputWindow != null)
                    {
                        try
                        {
                            // Item throws when no pane has this name, so the catch adds one; later
                            // loggers then find the same pane by name.
                            _outputWindowPane = asOutputWindow.OutputWindowPanes.Item(Resources.ProductName);
                        }
                        catch (Exception)
                        {
                            _outputWindowPane = asOutputWindow.OutputWindowPanes.Add(Resources.ProductName);
                        }
                    }
                }
            });
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return _scopeProvider?.Push(state) ?? NullScope.Instance;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public virtual void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Runs synchronously from any thread, so a caller on a background thread waits until
            // the UI thread has written the entry.
            ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
                // The Log function is not called on the UI thread. Marshall switch to UI thread.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                // Level filtering happens here, not in IsEnabled.
                if (logLevel == LogLevel.Debug || logLevel == LogLevel.Trace)
                {
                    return;
                }

                if (formatter == null)
                {
                    _outputWindowPane.OutputString(state.ToString());
                }
                else
                {
                    _outputWindowPane.OutputString(formatter(state, exception));
                }

                if (exception != null)
                {
                    WriteExceptionToOutputWindow(exception);
                }

                _outputWindowPane.OutputString("\n");

                // will bring up output window.
                if (logLevel == LogLevel.Critical || logLevel == LogLevel.Error)
                {
                    _outputWindowPane.Activate();
                }
            });
        }

        private void WriteExceptionToOutputWindow(Exception exception)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(WriteExceptionToOutputWindow));

            // Example: an InvalidOperationException with message "x" prints
            // "x(InvalidOperationException)" on a new line, then its stack trace. Each inner
            // exception follows after an "Inner Exception:" label, written the same way, down to
            // the innermost.
            _outputWindowPane.OutputString("\n" + exception.Message + "(" + exception.GetType().Name + ")\n" + exception.StackTrace);
            if (exception.InnerException != null)
            {
                _outputWindowPane.OutputString("Inner Exception:");
                WriteExceptionToOutputWindow(exception.InnerException);
            }
        }
    }
}
