using System.Collections.Generic;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.Publishing.Tasks
{
    /// <summary>
    /// Options for one publish of a path (every root when empty) to the targets (the server's first
    /// target when none). Languages are separated by ',' or ';'.
    /// </summary>
    public class PublishTaskOptions : TaskOptionsBase
    {
        public string Config { get; set; }
        public string EnvironmentName { get; set; }
        public string Languages { get; set; }
        public string Path { get; set; }
        public bool Republish { get; set; }
        public List<string> Targets { get; set; }

        public override void Validate()
        {
            Require(nameof(Config));
        }
    }
}
