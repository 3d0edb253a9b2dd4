/*
 * Represents one role file on disk and opens it in a Visual Studio editor on request.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class ModuleExplorerRoleViewModel : ModuleExplorerBaseViewModel
{
    [NotificationProperty]
    public abstract string Name { get; set; }

    public string FilePath { get; set; }

    public ModuleExplorerRoleViewModel(string filePath)
    {
        FilePath = filePath;
    }

    protected override void DoOpenEditor(object param)
    {
        // DTE calls must run on the UI thread, so this throws when called from any other thread.
        ThreadHelper.ThrowIfNotOnUIThread();
        var dte2 = SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().GetDTE2();

        // Opens FilePath through the DTE item operations with a fixed view kind.
        dte2.ItemOperations.OpenFile(FilePath, "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}");
    }
}
