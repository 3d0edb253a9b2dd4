/*
 * Represents one serialization subtree as a selectable row in a sync list. At construction it
 * reads the builder result's subtree. When that subtree is a filesystem tree spec, it copies the
 * spec's name and database, its logical path, and its physical path made relative to the solution
 * through the container's IVSIXService. The Commands list starts empty and is filled elsewhere.
 * Toggling IsSelected pushes the section's selection state down to every command that has not
 * completed.
 */
using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{

    public abstract class SyncSectionViewModel : AutoBindingObject, ISyncListItemViewModel
    {
        /// <summary>
        /// This is the source of the subtree specification that PopulateProperties reads.
        /// </summary>
        public ExecutableCommandBuilderResult ExecutableCommandBuilder { get; set; }

        [NotificationProperty]
        public abstract string Database { get; set; }
        [NotificationProperty]
        public abstract string Name { get; set; }
        [NotificationProperty]
        public abstract string Path { get; set; }
        [NotificationProperty]
        public abstract string PhysicalPath { get; set; }
        [NotificationProperty]
        public abstract bool? IsSelected { get; set; }
        [NotificationProperty]
        public abstract string ModuleNamespace { get; set; }

        public List<IExecutableItemCommand> Commands { get; private set; }

        private IServiceProvider _container;


        /// <summary>
        /// The parameterless constructor leaves Commands, the container and the builder result
        /// unset.
        /// </summary>
        public SyncSectionViewModel() { }

        public SyncSectionViewModel(IServiceProvider container, ExecutableCommandBuilderResult builderResult)
        {
            ExecutableCommandBuilder = builderResult;
            _container = container;
            Commands = new List<IExecutableItemCommand>();
            PopulateProperties();
        }

        private void PopulateProperties()
        {
            // Any other subtree type leaves name, database and both paths unset, but the row is
            // still initialised as unselected.
            if (ExecutableCommandBuilder.CommandBuilderResult.Subtree is FilesystemTreeSpec)
            {
                var spec = ExecutableCommandBuilder.CommandBuilderResult.Subtree as FilesystemTreeSpec;
                Name = spec.Name;
                Database = spec.Database;
                Path = spec.Path.ToPathString();
                // GetService returns null when IVSIXService is not registered, and the call would
                // then throw.
                PhysicalPath = _container.GetService<IVSIXService>().GetSolutionRelativePath(spec.PhysicalPath);
            }
            IsSelected = false;
        }

        /// <summary>
        /// Each read of this property creates a new RelayCommand around the same handler.
        /// </summary>
        public RelayCommand IsSelectedChanged => new RelayCommand(DoIsSelectedChanged);

        private void DoIsSelectedChanged()
        {
            // Completed commands keep their current selection. A null (indeterminate) IsSelected
            // is copied as null to the others.
            foreach (var command in Commands.Where(c => !c.Completed))
            {
                command.IsSelected = IsSelected;
            }
        }

        public SyncSectionViewModel CommandSection { get; set; }
    }
}
