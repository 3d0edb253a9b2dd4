/*
 * Contract for objects that carry a settable integer sort position.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    public interface IOrderedObject
    {
        int ObjectOrder { get; set; }
    }
}
