/*
 * Inputs for WatchTask: the config path, environment name, initial-pull skip, file-change
 * permission, and a cancellation token.
 */
using System.Threading;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Serialization.Client;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
	public class WatchTaskOptions : TaskOptionsExpressionsBase
	{
		public string Config { get; set; }

		public string EnvironmentName { get; set; }

		public bool SkipPull { get; set; }

		public bool AllowFileChanges { get; set; }

		public CancellationToken CancellationToken { get; set; }


		/// <summary>
		/// Config is required. EnvironmentName defaults to "default" and AllowFileChanges to false,
		/// while SkipPull gets no default here.
		/// </summary>
		public override void ValidateOptions()
		{
			Require(nameof(Config));

			Default(nameof(EnvironmentName), "default");
			Default(nameof(AllowFileChanges), false);
		}
	}
}
