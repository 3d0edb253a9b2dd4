/*
 * Contract for objects that carry the menu command service and the menu group Guid/Id used to show
 * a context menu, plus a handler called on right mouse clicks before that menu appears.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Windows.Input;

namespace SYMENIA.VSIX.Contracts
{
    public interface IOleMenuCommandServiceProvider
    {
        OleMenuCommandService OleMenuCommandService { get; set; }
        Guid MenuGroupGuid { get; set; }
        int MenuGroupId { get; set; }

        void PreProcessRightMouseClick(object sender, MouseButtonEventArgs e);
    }
}
