namespace SYMENIA.VSIX.SitecoreModuleExplorer.Events
{
    /// <summary>
    /// Event arguments that carry one parsed module configuration to event handlers.
    /// </summary>
    public class ModuleChangeEventArgs : System.EventArgs
    {
        public PermissiveParser.Models.VSIXModuleConfig Module { get; set; }
    }
}
