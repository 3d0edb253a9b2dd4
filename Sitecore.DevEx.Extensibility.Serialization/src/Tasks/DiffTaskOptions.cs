/*
 * Carries the settings for a diff between two environments and validates them: Config, Source and
 * Destination are required, both databases default to master, Include and Exclude default to empty
 * lists, and a non-blank Path cannot be combined with any include or exclude pattern.
 */
using Sitecore.DevEx.Client.Tasks;
using System.Linq;
using System.Threading;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class DiffTaskOptions : TaskOptionsExpressionsBase
    {
        public string Config { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string Path { get; set; }
        public string SourceDatabase { get; set; }
        public string DestinationDatabase { get; set; }
        public bool Push { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public override void ValidateOptions()
        {
            Require(nameof(Config));
            Require(nameof(Source));
            Require(nameof(Destination));
            Default(nameof(SourceDatabase), "master");
            Default(nameof(DestinationDatabase), "master");
            Default(nameof(Include), new System.Collections.Generic.List<string>());
            Default(nameof(Exclude), new System.Collections.Generic.List<string>());

            // A whitespace-only Path counts as absent, matching DiffTask's branch test; Include
            // and Exclude receive their defaults above before Any() reads them here.
            if (!string.IsNullOrWhiteSpace(Path))
            {
                if (Include.Any() || Exclude.Any())
                {
                    throw new TaskValidationException("Both Path and module filters (Include, Exclude) were provided. You can either diff a specific path OR module configurations, not both at the same time.");
                }
            }
        }
    }
}
