namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    /// <summary>
    /// Marks a view model that maps a JSON array of child elements.
    /// </summary>
    public interface IElementContainer
    {
    }
}
