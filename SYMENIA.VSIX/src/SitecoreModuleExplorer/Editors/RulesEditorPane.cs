/*
 * Editor pane for the rules of one include in a module. It has no file of its own. Load works out
 * the module path and include name from the document name, fetches the module from the config view
 * model cache, and binds that include's rule container to the control. Saving is handled by the
 * part-pane base, and closing reverts unsaved edits.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public class RulesEditorPane : ModuleExplorerModulePartObjectPaneBase<RulesEditorFactory, RulesEditor, ModuleExplorerRuleContainerViewModel>
{
    /// <summary>
    /// The caption is built from the owning include, for example "Rules for Home"; Model must be
    /// loaded before this is read.
    /// </summary>
    protected override String PaneCaptionText => "Rules for " + Model.OwnerInclude.Name;
    protected override String DocumentNameExtension => RulesEditorFactory.DOCUMENT_NAME_EXTENSION;

    public override Int32 Load(String pszFilename, UInt32 grfMode, Int32 fReadOnly)
    {
        try
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    // The name is parsed rather than read from a file. For
                    // "C:\m\A.module.json\Home.x.svsrules", the module is looked up by
                    // "C:\m\A.module.json" and name is the include name "Home.x".
                    var name = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(pszFilename));
                    var moduleFilePath = Path.GetDirectoryName(pszFilename);
                    this.OwnerModule = await SVSVSIXPackage.Container.GetService<ISVSConfigViewModelCache>()
                        .GetModuleByFilenameAsync(moduleFilePath).ConfigureAwait(false);
                    // Takes the first rule container of the first include whose name matches
                    // exactly, with case counted; with no match Model becomes null and the control
                    // gets a null DataContext.
                    this.Model = this.OwnerModule.Includes.Where(i => i.Name == name)
                    .Select(i => i.ChildContainers.OfType<ModuleExplorerRuleContainerViewModel>().FirstOrDefault()).FirstOrDefault();
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    this.Control.DataContext = Model;

                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
                }
            });
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
        }
        return VSConstants.S_OK;
    }

    public override Int32 Close()
    {
        ThreadHelper.ThrowIfNotOnUIThread(nameof(Close));
        // Read-only rule containers and an unloaded model are not reverted.
        if (Model?.ModelReadOnly == false)
            Model?.RevertModel();
        return base.Close();
    }

}
