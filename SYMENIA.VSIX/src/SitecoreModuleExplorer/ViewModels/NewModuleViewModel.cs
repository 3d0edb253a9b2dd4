/*
 * Collects a namespace and a file path for a new module in a dialog. The browse command opens a
 * save dialog for a .module.json file, suggests a name from the namespace and starts in the folder
 * of the Sitecore configuration root. It stores the chosen path in ModuleFilePath, and Accept
 * closes the window with a DialogResult of true.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Action = System.Action;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class NewModuleViewModel : AutoBindingObject, ICloseWindowEventSource, INewElementClient
    {
        #region Event Handlers

        public event CloseWindowEventSourceEventHandler CloseWindow;

        internal void RaiseCloseWindow()
        {
            CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs() { DialogResult = true });
        }

        #endregion Event Handlers

        #region Overridables

        [NotificationProperty]
        public abstract string ModuleNamespace { get; set; }
        [NotificationProperty]
        public abstract string ModuleFilePath { get; set; }

        #endregion Overridables

        #region Commands

        public RelayCommand Accept => new RelayCommand(DoAccept);
        public RelayCommand BrowseForModulePath => new RelayCommand(DoBrowseForModulePath);

        private void DoBrowseForModulePath()
        {
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Module file (*.module.json)|*.module.json|All files (*.*)|*.*";
                // The suggested name is the last dot-separated part of the namespace with empty
                // parts skipped, so Project.Site.Feature gives Feature.module.json.
                if (!string.IsNullOrEmpty(ModuleNamespace))
                    saveFileDialog.FileName = ModuleNamespace.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                        .Last() + ".module.json";
                saveFileDialog.Title = "Pick a location for the module file";
                saveFileDialog.AddExtension = true;
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.DefaultExt = ".module.json";
                // Resolves ISVSService from the package container and starts in the directory that
                // contains the configuration root path.
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(SVSVSIXPackage.Container.GetService<ISVSService>().SitecoreConfigurationRootPath);
                saveFileDialog.OverwritePrompt = true;
                // Lets the dialog treat .module.json as one extension rather than just .json.
                saveFileDialog.SupportMultiDottedExtensions = true;
                saveFileDialog.ValidateNames = true;
                // ModuleFilePath changes only when the user confirms; cancelling keeps the
                // previous value.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    ModuleFilePath = saveFileDialog.FileName;
                }
            }
        }

        private void DoAccept()
        {
            RaiseCloseWindow();
        }

        #endregion Commands
    }
}
