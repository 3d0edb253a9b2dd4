/*
 * Contract for editor panes that hold a settable Visual Studio window frame.
 */
using Microsoft.VisualStudio.Shell.Interop;

namespace SYMENIA.VSIX.Contracts
{
    public interface ISICEditorPane
    {
        IVsWindowFrame Frame { get; set; }
    }
}
