/*
 * Exposes a parsed file's path, description and schema name.
 */
namespace SYMENIA.PermissiveParser.Contracts
{
    public interface IParsedInfo
    {
        string Path { get; }
        string Description { get; }

        string Schema { get; }
    }
}
