using System.Windows;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// The plugin dialog of ModuleExplorerManagePluginsViewModel; its Accept closes it through CloseWindowOnEvent.
    /// </summary>
    public partial class ManagePluginsWindow : Window
    {
        public ManagePluginsWindow()
        {
            InitializeComponent();
        }
    }
}
