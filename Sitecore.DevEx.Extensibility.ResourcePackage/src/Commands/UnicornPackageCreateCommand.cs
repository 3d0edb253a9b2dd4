/*
 * Defines the "unicorn" subcommand, which registers config, output, overwrite, path, verbose and
 * trace options. Handle awaits UnicornPackageCreateTask.Execute with the parsed
 * UnicornPackageCreateArgs and returns exit code 0.
 */
using System;
using System.Threading.Tasks;
using Sitecore.DevEx.Extensibility.ResourcePackage.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Commands
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class UnicornPackageCreateCommand : SubcommandBase<UnicornPackageCreateTask, UnicornPackageCreateArgs>
    {
        public UnicornPackageCreateCommand(IServiceProvider container)
            : base("unicorn", "Creates a new resource item package from unicorn serialization", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Output);
            AddOption(ArgOptions.Overwrite);
            // Path takes the place of the include and exclude options;
            // UnicornPackageCreateTaskOption.Validate requires it alongside Config and Output.
            AddOption(ArgOptions.Path);

            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(UnicornPackageCreateTask task, UnicornPackageCreateArgs args)
        {
            await task.Execute(args).ConfigureAwait(false);

            return 0;
        }
    }
}
