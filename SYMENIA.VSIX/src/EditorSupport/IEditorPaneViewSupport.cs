/*
 * Contract for editor views that take a file name together with the text buffer lines they
 * display.
 */
using Microsoft.VisualStudio.TextManager.Interop;

namespace SYMENIA.VSIX.EditorSupport
{
    public interface IEditorPaneViewSupport
    {
        void SetViewParameters(string fileName, IVsTextLines textLines);
    }
}
