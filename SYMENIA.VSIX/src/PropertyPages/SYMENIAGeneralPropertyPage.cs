using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;

namespace SYMENIA.VSIX.PropertyPages
{
    /// <summary>
    /// The project's configuration-independent page. The project node only lists it by GUID and no setting of its
    /// own is known, so its control is empty.
    /// </summary>
    [ComVisible(true)]
    [Guid("289039BE-77F1-4CEC-A192-D4587817BC1A")]
    public class SYMENIAGeneralPropertyPage : SettingsPageBase
    {
        public SYMENIAGeneralPropertyPage()
        {
            Name = "General";
            SettingsControl = new UserControl();
        }

        protected override int ApplyChanges()
        {
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
        }
    }
}
