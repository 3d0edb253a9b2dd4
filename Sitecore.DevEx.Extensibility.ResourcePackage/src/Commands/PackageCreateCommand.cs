/*
 * Defines the "create" subcommand, which registers config, output, overwrite, include, exclude,
 * verbose and trace options. Handle is the override that receives a PackageCreateTask with
 * PackageCreateArgs and awaits the task's Execute on those arguments.
 */
using System;
using System.Threading.Tasks;
using Sitecore.DevEx.Extensibility.ResourcePackage.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Commands
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PackageCreateCommand : SubcommandBase<PackageCreateTask, PackageCreateArgs>
    {
        public PackageCreateCommand(IServiceProvider container)
            : base("create", "Creates a new resource item package", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Output);
            AddOption(ArgOptions.Overwrite);
            AddOption(ArgOptions.Include);
            AddOption(ArgOptions.Exclude);

            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(PackageCreateTask task, PackageCreateArgs args)
        {
            await task.Execute(args).ConfigureAwait(false);

            // The exit code is 0 once Execute completes; an exception thrown by Execute propagates
            // out of Handle rather than turning into a nonzero return.
            return 0;
        }
    }
}
