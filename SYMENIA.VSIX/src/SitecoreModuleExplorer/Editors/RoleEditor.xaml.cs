/*
 * Document editor for one role predicate of a module, made of three parts: a WPF user control, an
 * editor factory identified by its GUID and the ".sicrole" extension, and a pane that binds the
 * control to the matching role view model. Load finds the owning module from the directory of the
 * opened path through the view-model cache. It then picks the role whose DocumentName equals that
 * path and binds it on the UI thread. Close reverts pending edits of a writable model before the
 * base pane closes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using SYMENIA.VSIX.EditorSupport;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
    /// <summary>
    /// Interaction logic for RoleEditor.xaml
    /// </summary>
    public partial class RoleEditor : System.Windows.Controls.UserControl
    {
        public RoleEditor()
        {
            InitializeComponent();
        }
    }

    [Guid("D26EEA11-55BA-46F7-9C6B-FF1295EEFE24")]
    public class RoleEditorFactory : EditorFactoryBase<RoleEditorPane>
    {
        /// <summary>
        /// Role documents are opened under names ending in this extension, and the pane reports it
        /// as its DocumentNameExtension.
        /// </summary>
        public const string DOCUMENT_NAME_EXTENSION = @".sicrole";
        public RoleEditorFactory()
        {
        }
    }

    public class RoleEditorPane : ModuleExplorerModulePartObjectPaneBase<RoleEditorFactory, RoleEditor, ViewModels.ModuleExplorerRolePredicateViewModel>
    {
        protected override string PaneCaptionText
        {
            get
            {
                return $@"{Model.Domain}\{Model.Pattern}";
            }
        }
        protected override string DocumentNameExtension
        {
            get
            {
                return RoleEditorFactory.DOCUMENT_NAME_EXTENSION;
            }
        }

        public override int Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            try
            {
                // The lookup is started but not awaited, so Load returns S_OK before Model is set.
                // Failures inside reach only the log, never the return value.
                ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                {
                    try
                    {
                        string moduleFilePath = System.IO.Path.GetDirectoryName(pszFilename);

                        // The module is found by the document's directory; for example,
                        // C:\mod\sitecore-editors.sicrole gives C:\mod. With
                        // ConfigureAwait(false), the code after this await may run on a pool
                        // thread.
                        OwnerModule = await SVSVSIXPackage.Container.GetService<Contracts.ISVSConfigViewModelCache>().GetModuleByFilenameAsync(moduleFilePath).ConfigureAwait(false);

                        // String == is an exact, case-sensitive comparison. If no role's
                        // DocumentName matches the path that way, Model stays null.
                        Model = OwnerModule.RoleContainer.Roles.Where(i => i.DocumentName == pszFilename).FirstOrDefault();

                        // WPF requires DataContext to be set on the UI thread. After
                        // ConfigureAwait(false) that is not guaranteed, so the code switches back
                        // first.
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                        Control.DataContext = Model;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
            }

            return VSConstants.S_OK;
        }

        public override int Close()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(Close));

            // A null model counts as read-only and nothing is reverted. Only a writable model has
            // its unsaved edits undone, so closing the pane discards them.
            if (!(Model?.ModelReadOnly ?? true))
            {
                Model?.RevertModel();
            }

            return base.Close();
        }
    }
}
