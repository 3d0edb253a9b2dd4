/*
 * Base for panes that edit one part of a module, such as its rules, rather than a whole module
 * file. Saving copies the part's view model into its configuration, then does the same for the
 * owning module. It then writes the module configuration, because the part has no file of its own.
 * Parts that come from a package are not written; only their document name is returned.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json.Linq;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public abstract class ModuleExplorerModulePartObjectPaneBase<TFactory, TControl, TModel> : ModuleExplorerEditorPaneBase<TFactory, TControl, TModel>
    where TFactory : IVsEditorFactory
    where TControl : UserControl, new()
    where TModel : ModuleExplorerModuleEditorViewModelBase, ISVSConfigMapper<JObject>
{
    protected abstract String PaneCaptionText { get; }
    protected abstract String DocumentNameExtension { get; }
    /// <summary>
    /// The module that owns the edited part; the derived pane sets it when loading, and SaveDocData
    /// needs it for writable parts.
    /// </summary>
    protected ModuleExplorerModuleViewModel OwnerModule { get; set; }

    public override int SaveDocData(VSSAVEFLAGS dwSave, out String pbstrMkDocumentNew, out Int32 pfSaveCanceled)
    {
        try
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(SaveDocData));

            if (!this.Model.FromPackage)
            {
                // The part is unmapped first, then its owner, and only after both does the module
                // configuration get written.
                this.Model.UnMapSICConfigObject();
                var moduleConfig = OwnerModule.OriginalObject;
                OwnerModule.UnMapSICConfigObject();
                SVSVSIXPackage.Container?.GetService<ISVSService>()
                    .WriteModuleConfiguration(moduleConfig);
                this.Model.IsDirty = false;

                pbstrMkDocumentNew = this.Model.DocumentName;

                // Resets the frame caption to PaneCaptionText on the main thread without blocking
                // the save; the save result does not wait for it.
                Task.Run(async () =>
                {
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    Model.CurrentFrame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, PaneCaptionText);
                });
            }
            else pbstrMkDocumentNew = this.Model.DocumentName;

            pfSaveCanceled = 0;

            return VSConstants.S_OK;
        }
        catch (Exception ex)
        {
            SVSVSIXPackage.Container?.GetService<IVSIXService>()?.HandleError(ex, ex.Message);
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 1;
            return VSConstants.E_FAIL;
        }

    }
}
