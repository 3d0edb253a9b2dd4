/*
 * Base for models that fill themselves from JSON text and record their file path.
 */
namespace SYMENIA.PermissiveParser.Models
{
    public abstract class ParsedSICConfigurationFileBase
    {
        public abstract void ParseJSON(string fileContents);

        public string ParsedFilePath { get; set; }
    }
}
