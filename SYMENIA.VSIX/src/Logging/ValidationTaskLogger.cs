/*
 * Records every validation message in memory while still writing it to the Output window through
 * the base logger.
 */
using EnvDTE;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;

namespace SYMENIA.VSIX.Logging
{
    /// <summary>
    /// Custom logger used to track validation messages during a single context validation.
    /// </summary>
    internal class ValidationTaskLogger : OutputWindowLogger
    {
        public class ValidationTaskMessage
        {
            public LogLevel LogLevel { get; set; }

            public string Message { get; set; }
        }

        /// <summary>
        /// Grows for the logger's lifetime; nothing here clears it.
        /// </summary>
        public List<ValidationTaskMessage> Messages { get; private set; }

        internal ValidationTaskLogger(SYMENIA.VSIX.Contracts.IVSIXService vsixServices) : base(vsixServices)
        {
            this.Messages = new List<ValidationTaskMessage>();
        }

        public override void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The base skips Debug and Trace output, but the message is still recorded below at
            // every level.
            base.Log(logLevel, eventId, state, exception, formatter);

            // Formats the text as the base does: with the formatter when given, otherwise with
            // state.ToString().
            string message;
            if (formatter == null)
            {
                message = state.ToString();
            }
            else
            {
                message = formatter(state, exception);
            }

            this.Messages.Add(new ValidationTaskMessage
            {
                LogLevel = logLevel,
                Message = message,
            });
        }
    }
}
