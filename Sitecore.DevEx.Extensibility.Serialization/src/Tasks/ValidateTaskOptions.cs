/*
 * Inputs for ValidateTask: the config path, whether to attempt fixes, and a cancellation token.
 * Only Config is required.
 */
using System.Threading;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Serialization.Client;
namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
	public class ValidateTaskOptions: TaskOptionsExpressionsBase
	{
		//inputs
		public string Config { get; set; }
		
		public bool Fix { get; set; }

		public CancellationToken CancellationToken { get; set; }

		public override void ValidateOptions()
		{
			Require(nameof(Config));
		}
	}
}
