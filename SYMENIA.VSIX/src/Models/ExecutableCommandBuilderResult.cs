/*
 * Holds a CommandBuilderResult together with a TreeSyncOperation so both can travel as one value.
 */
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Execution;

namespace SYMENIA.VSIX.Models
{
    public class ExecutableCommandBuilderResult
    {
        public CommandBuilderResult CommandBuilderResult { get; set; }
        public TreeSyncOperation Operation { get; set; }
    }
}
