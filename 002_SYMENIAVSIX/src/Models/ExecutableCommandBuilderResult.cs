using Sitecore.DevEx.Serialization.Client;

namespace SYMENIA.VSIX.Models
{
    /// <summary>
    /// Pairs a built command with the tree sync operation it is meant to perform.
    /// </summary>
    public class ExecutableCommandBuilderResult
    {
        public CommandBuilderResult CommandBuilderResult { get; set; }
        public TreeSyncOperation Operation { get; set; }
    }
}
