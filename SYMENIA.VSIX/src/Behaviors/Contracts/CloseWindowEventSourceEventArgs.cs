using System;

namespace SYMENIA.VSIX.Behaviors.Contracts
{
    /// <summary>
    /// Asks the window bound to the event source to close with this dialog result.
    /// </summary>
    public class CloseWindowEventSourceEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }
}
