/*
 * Declares a parser that loads configuration under a root folder and finds the parsed object for a
 * file path.
 */
using SYMENIA.PermissiveParser.Models;

namespace SYMENIA.PermissiveParser.Contracts
{
    public interface ISVSConfigurationParser<TRootConfig> where TRootConfig : RootConfig
    {
        TRootConfig RootConfiguration { get; }

        void Initialize(string sicRootFolder);

        void ParseConfiguration();

        IParsedInfo GetParsedObjectForFile(string filePath);
    }
}
