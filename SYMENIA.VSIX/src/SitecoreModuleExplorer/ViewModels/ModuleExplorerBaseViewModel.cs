/*
 * Base for the explorer's editor-bound view models. It watches its own PropertyChanged
 * notifications and sets IsDirty to true for any property outside an ignore set, so derived
 * classes only have to clear the flag after loading data. The constructor also resolves a VSIX
 * service and a logger from the package container; both stay null when the container is not set.
 * OpenEditor wraps the overridable DoOpenEditor, which does nothing here.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SYMENIA.VSIX.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    /// <summary>
    /// This is the base for all editor bound view models - it simply manages the dirty and selected state of the element
    /// </summary>
    public abstract class ModuleExplorerBaseViewModel : AutoBindingObject
    {
        /// <summary>
        /// Names of properties whose changes do not mark the object dirty. The setter is protected,
        /// so derived classes can extend or replace the set.
        /// </summary>
        protected HashSet<string> PropertiesToIgnoreForDirty { get; set; }

        [NotificationProperty]
        public abstract bool IsExpanded { get; set; }

        [NotificationProperty]
        public abstract bool IsSelected { get; set; }

        [NotificationProperty]
        public abstract bool ModelReadOnly { get; set; }

        [NotificationProperty]
        public abstract bool IsDirty { get; set; }

        [NotificationProperty]
        public abstract bool InvalidJSONFormat { get; set; }

        [NotificationProperty]
        public abstract bool FromPackage { get; set; }

        protected SYMENIA.VSIX.Contracts.IVSIXService VsixService { get; set; }
        protected ILogger Logger { get; set; }

        public ModuleExplorerBaseViewModel()
        {
            // IsDirty is listed so the handler's own write is not counted as an edit.
            // InvalidJSONFormat and FromPackage are not listed, so setting either of them also
            // marks the object dirty.
            PropertiesToIgnoreForDirty = new HashSet<string>()
            {
                nameof(IsExpanded),
                nameof(IsSelected),
                nameof(IsDirty),
                nameof(ModelReadOnly)
            };

            PropertyChanged += ModuleExplorerBaseViewModel_PropertyChanged;
            VsixService = SVSVSIXPackage.Container?.GetService<SYMENIA.VSIX.Contracts.IVSIXService>();
            Logger = SVSVSIXPackage.Container?.GetRequiredService<ILoggerFactory>().CreateLogger("EditorFactoryBase");
        }

        private void ModuleExplorerBaseViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertiesToIgnoreForDirty.Contains(e.PropertyName))
            {
                return;
            }
            // Any other change sets the flag, including changes made while loading data. The
            // loaders in the derived view models clear it afterwards.
            IsDirty = true;
        }

        /// <summary>
        /// Each read of this property creates a new command.
        /// </summary>
        public RelayCommand OpenEditor => new RelayCommand(DoOpenEditor);
        protected virtual void DoOpenEditor(object param) { }
    }
}
