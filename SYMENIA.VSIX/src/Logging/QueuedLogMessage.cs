/*
 * Pairs a message's text with an ActivateOutputWindow flag, as a plain data holder.
 */
using Microsoft.Extensions.Logging;

namespace SYMENIA.VSIX.Logging
{
    class QueuedLogMessage
    {
        public string Message { get; set; }
        public bool ActivateOutputWindow { get; set; }
    }
}
