/*
 * Connects Microsoft.Extensions.Logging to an MSBuild task log in two halves. Log may run on any
 * thread: it only queues the formatted message under a lock and signals an event.
 * ProcessLogMessages runs on the task's own thread, waits for that event or a completion event,
 * and drains the queue into the TaskLoggingHelper. Error and critical messages are split into
 * blocks, so a file position found in a block becomes the file, line and column of an MSBuild
 * error.
 */
namespace SYMENIA.BuildComponents.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions.Internal;

    internal class BuildTaskLogger : Microsoft.Extensions.Logging.ILogger
    {
        private class LogJournalEntry
        {
            public LogLevel LogLevel { get; set; }

            public string Message { get; set; }
        }

        private TaskLoggingHelper _taskLoggingHelper;
        /// <summary>
        /// Matches two spaces, "in", a path and "(≈line:column)"; for "  in C:\x\item.yml(≈12:5)"
        /// it captures the path, 12 and 5.
        /// </summary>
        private Regex _filePositionPattern = new Regex(@"^  in (.*)\(≈(\d*):(\d*)\)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Auto-reset, so several Log calls between two waits wake the reader once; that is enough
        /// because each wake drains the whole queue.
        /// </summary>
        private AutoResetEvent _newJournalEntry = new AutoResetEvent(false);
        private object _journalQueueLock = new object();
        private Queue<LogJournalEntry> _journalQueue = new Queue<LogJournalEntry>();

        private IExternalScopeProvider _scopeProvider = new LoggerExternalScopeProvider();

        public BuildTaskLogger(TaskLoggingHelper taskLoggingHelper)
        {
            _taskLoggingHelper = taskLoggingHelper;
        }

        /// <summary>
        /// Lets the one logger shared through BuildTaskLoggerFactory write to the log of whichever
        /// task is currently running.
        /// </summary>
        public void UpdateTaskLoggingHelper(TaskLoggingHelper taskLoggingHelper) => _taskLoggingHelper = taskLoggingHelper;

        public IDisposable BeginScope<TState>(TState state) => _scopeProvider?.Push(state) ?? NullScope.Instance;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Without a formatter the state's ToString is used; the exception reaches only the
            // formatter and is not logged otherwise.
            var message = formatter == null ? state.ToString() : formatter(state, exception);
            lock (_journalQueueLock)
            {
                _journalQueue.Enqueue(new LogJournalEntry()
                {
                    LogLevel = logLevel,
                    Message = message
                });
                _newJournalEntry.Set();
            }
        }

        internal void ProcessLogMessages(AutoResetEvent completionEvent, CancellationToken token)
        {
            var complete = false;

            // Cancellation is checked only here, after a wait returns, so a cancelled token stops
            // the loop only once one of the events is signalled.
            while (!token.IsCancellationRequested && !complete)
            {
                var waitHandles = new[] { completionEvent, _newJournalEntry };
                // WaitAny returns the lowest signalled index, so completion wins when both are
                // set; the queue is still drained below before the loop ends, so the last messages
                // still reach the log.
                if (WaitHandle.WaitAny(waitHandles) == 0)
                {
                    complete = true;
                }

                lock (_journalQueueLock)
                {
                    while (_journalQueue.Any())
                    {
                        var entry = _journalQueue.Dequeue();

                        switch (entry.LogLevel)
                        {
                            // None falls through without a case and is dropped.
                            case LogLevel.Debug:
                            case LogLevel.Trace:
                                _taskLoggingHelper.LogMessage(MessageImportance.Low, entry.Message);
                                break;
                            case LogLevel.Information:
                                _taskLoggingHelper.LogMessage(MessageImportance.Normal, entry.Message);
                                break;
                            case LogLevel.Warning:
                                // A warning is written twice: once as a high-importance message
                                // and once as an MSBuild warning.
                                _taskLoggingHelper.LogMessage(MessageImportance.High, entry.Message);
                                _taskLoggingHelper.LogWarning(entry.Message);
                                break;
                            case LogLevel.Error:
                            case LogLevel.Critical:
                                _taskLoggingHelper.LogMessage(MessageImportance.High, entry.Message);
                                LogErrors(entry.Message);
                                break;
                        }
                    }
                }
            }
        }

        private void LogErrors(string message)
        {
            var errorMessageDetail = new StringBuilder();

            using (var reader = new StringReader(message))
            {
                int lineNumber = 0;
                int columnNumber = 0;
                string fileName = null;

                string line;
                do
                {
                    line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                    {
                        var match = _filePositionPattern.Match(line);
                        if (match.Success)
                        {
                            fileName = match.Groups[1].Value;
                            // Empty digit groups fail to parse and leave 0.
                            int.TryParse(match.Groups[2].Value, out lineNumber);
                            int.TryParse(match.Groups[3].Value, out columnNumber);
                        }
                        else
                        {
                            errorMessageDetail.AppendLine(line);
                        }
                    }
                    else
                    {
                        // A blank line and the end of the text (ReadLine returning null) both
                        // close a block, so the last block is logged without a trailing blank
                        // line; two blank lines in a row log an empty error.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            _taskLoggingHelper.LogError(errorMessageDetail.ToString());
                        }
                        else
                        {
                            _taskLoggingHelper.LogError(subcategory: "SYMENIA", errorCode: "SYMENIA000", helpKeyword: null, file: fileName, lineNumber: lineNumber, columnNumber: columnNumber, endLineNumber: lineNumber, endColumnNumber: columnNumber, message: errorMessageDetail.ToString());
                            // Only the file name is reset; leftover line and column values go
                            // unused because without a file name the plain overload is called.
                            fileName = null;
                        }

                        errorMessageDetail.Clear();
                    }
                } while (line != null);
            }
        }
    }
}
