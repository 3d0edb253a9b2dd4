using System.Collections.Generic;

namespace Sitecore.DevEx.Extensibility.Indexing.Commands
{
    /// <summary>
    /// What the index tasks act on: the project folder, the environment and the index names (every
    /// index of the environment when empty).
    /// </summary>
    public class IndexSchemaArgs
    {
        public string Config { get; set; }
        public string EnvironmentName { get; set; }
        public IList<string> Indexes { get; set; }
        public bool Verbose { get; set; }
    }
}
