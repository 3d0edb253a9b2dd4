/*
 * Contract for new-element dialogs that expose an Accept command and can ask their window to
 * close.
 */
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    public interface INewElementClient : ICloseWindowEventSource
    {
        RelayCommand Accept { get; }
    }
}
