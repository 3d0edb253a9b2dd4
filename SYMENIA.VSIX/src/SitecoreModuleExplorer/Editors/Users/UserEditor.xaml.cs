/*
 * Document editor for one user predicate of a module, made of three parts: a WPF user control, an
 * editor factory with its GUID and the ".sicuser" extension, and a pane that binds the control to
 * the matching user view model. Load resolves the owning module from the directory of the opened
 * document through the view-model cache. It then selects the user whose DocumentName equals that
 * path and sets it as the control's DataContext on the UI thread. Close undoes pending edits of a
 * writable model before the base pane closes.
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
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors.Users
{
    /// <summary>
    /// Interaction logic for UserEditor.xaml
    /// </summary>
    public partial class UserEditor : System.Windows.Controls.UserControl
    {
        public UserEditor()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// ModuleExplorerUserPredicateViewModel.CreateEditorFrame passes this same GUID string, which
    /// is how a user's frame is tied to this factory.
    /// </summary>
    [Guid("6ECD497D-2319-45E0-97AC-FF05D2B46EE0")]
    public class UserEditorFactory : EditorFactoryBase<UserEditorPane>
    {
        /// <summary>
        /// ModuleExplorerUserPredicateViewModel.DocumentName ends in this extension, and Load later
        /// matches against that same name.
        /// </summary>
        public const string DOCUMENT_NAME_EXTENSION = @".sicuser";
        public UserEditorFactory()
        {
        }

    }

    public class UserEditorPane : ModuleExplorerModulePartObjectPaneBase<UserEditorFactory, UserEditor, ModuleExplorerUserPredicateViewModel>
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
                return UserEditorFactory.DOCUMENT_NAME_EXTENSION;
            }
        }

        public override int Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            try
            {
                // The task is fire-and-forget, so S_OK comes back before Model is known.
                // Exceptions inside the lambda are only logged.
                ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                {
                    try
                    {
                        string moduleFilePath = System.IO.Path.GetDirectoryName(pszFilename);

                        // GetRequiredService throws when the cache is not registered, and that
                        // exception lands in the catch below. The directory of, say,
                        // C:\mod\sitecore-jdoe.sicuser is C:\mod.
                        OwnerModule = await SVSVSIXPackage.Container.GetRequiredService<Contracts.ISVSConfigViewModelCache>().GetModuleByFilenameAsync(moduleFilePath).ConfigureAwait(false);

                        // The match uses exact, case-sensitive string equality. When no user's
                        // DocumentName matches, Model is null.
                        Model = OwnerModule.UserContainer.Users.Where(i => i.DocumentName == pszFilename).FirstOrDefault();

                        // ConfigureAwait(false) above may leave execution off the UI thread, and a
                        // WPF control's DataContext has to be set on it.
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

            // When Model is null, the ?? treats it as read-only. Only a writable model is
            // reverted, so edits made in the pane are dropped on close.
            if (!(Model?.ModelReadOnly ?? true))
            {
                Model?.RevertModel();
            }

            return base.Close();
        }
    }
}
