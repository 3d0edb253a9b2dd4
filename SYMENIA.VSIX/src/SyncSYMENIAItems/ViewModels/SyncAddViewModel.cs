/*
 * Declares an empty bindable view model that adds nothing of its own beyond inheriting
 * AutoBindingObject.
 */
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{ 
	public class SyncAddViewModel : AutoBindingObject
    {
        public SyncAddViewModel() { }
	}
}
