using System;
using System.Collections.Generic;
using System.Windows;
using SYMENIA.VSIX.Contracts;
using Support = SYMENIA.WPFLibrary.Support;
using Microsoft.Extensions.DependencyInjection;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using Microsoft.VisualStudio.Shell;
using Sitecore.DevEx.Serialization;
using Microsoft.Extensions.Logging;
using EnvDTE80;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
	public abstract class ModuleExplorerItemViewModel : ModuleExplorerSerializedItemsViewModel
	{
		/// <summary>
		/// Gets the file of the source item
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// Gets or sets the name of the node
		/// </summary>
		[Support.NotificationProperty()]
		public abstract string Name { get; set; }

        /// <summary>
        /// Creates a node for an item under given path
        /// </summary>
        /// <param name="filePath">Path of the item</param>
        public ModuleExplorerItemViewModel(string filePath) : base(!string.IsNullOrEmpty(filePath) ? Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) : string.Empty)
        {
            FilePath = filePath;
        }


        /// <summary>
        /// Opens the item in an editor
        /// </summary>
        protected override void DoOpenEditor(object param)
		{
            ThreadHelper.ThrowIfNotOnUIThread("DoOpenEditor");

            DTE2 dte = SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().GetDTE2();
            dte.ItemOperations.OpenFile(this.FilePath);
        }

		/// <summary>
		/// Refreshes Name and children of the node based on the file system
		/// </summary>
		internal void RefreshChildren()
		{
			// Files on disk with no matching child are created; those matched by an existing child
			// are dropped from this set below.
			var toCreate = new HashSet<string>(Directory.GetFiles(FolderPath, "*.yml"));
			var toRemove = new List<ModuleExplorerItemViewModel>();
			foreach (var child in Items)
			{
				if (!File.Exists(child.FilePath))
					toRemove.Add(child);
				else
					toCreate.Remove(child.FilePath);
			}
			foreach (var filePath in toCreate)
			{
				// Children are built through the proxy so the abstract Name can be set; the name
				// is the file name without ".yml".
				var child = Support.AutoPropertyProxy.Allocate<ModuleExplorerItemViewModel>(o =>
				{
					o.Name = Path.GetFileNameWithoutExtension(filePath);
				}, filePath);
					
				// Inserting before the first child whose name sorts after the new one keeps Items
				// ordered case-insensitively; with no such child it is appended.
				for (var i = 0; i != Items.Count; i++)
				{
					if (String.Compare(Items[i].Name, child.Name, StringComparison.InvariantCultureIgnoreCase) > 0)
					{
						Items.Insert(i, child);
						child = null;
						break;
					}
				}
				if (child != null)
					Items.Add(child);
			}
			// Removal runs after the loop over Items, since removing inside it would change the
			// collection being enumerated.
			foreach (var child in toRemove)
				Items.Remove(child);
		}
	}
}
