/*
 * A checklist entry for a module reference that will not stay checked while its module name is
 * unknown.
 */
using System.ComponentModel;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleReferenceCheckListItem : AutoBindingObject
    {
        [NotificationProperty]
        public abstract bool Checked { get; set; }

        [NotificationProperty]
        public abstract string ModuleName { get; set; }

        [NotificationProperty]
        public abstract bool UnknownModuleName { get; set; }

        public ModuleReferenceCheckListItem()
        {
            PropertyChanged += ModuleReferenceCheckListItem_PropertyChanged;
        }

        private void ModuleReferenceCheckListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Resetting Checked raises this handler again with Checked false, so the reset stops
            // after one round.
            if (e.PropertyName == "Checked")
                if (UnknownModuleName && Checked == true)
                    Checked = false;
        }
    }
}
