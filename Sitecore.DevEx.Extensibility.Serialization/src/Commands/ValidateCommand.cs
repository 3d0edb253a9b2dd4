/*
 * ValidateArgs adds the Verbose and Trace flags required by IVerbosityArgs to the validate task
 * options. ValidateCommand registers the command line options, runs ValidateTask with the parsed
 * arguments, reports any exception to HandleTelemetryException under the command's type name, and
 * then rethrows it.
 */
using JetBrains.Annotations;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
    [PublicAPI]
    [ExcludeFromCodeCoverage]
    public class ValidateArgs :
        ValidateTaskOptions,
        IVerbosityArgs
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }

    [PublicAPI]
    [ExcludeFromCodeCoverage]
    public class ValidateCommand :
        SubcommandBase<ValidateTask, ValidateArgs>
    {
        public ValidateCommand(IServiceProvider container)
            : base("validate", "Checks serialized items for validity and can fix common issues", container)
        {
            // Unlike the sync commands, validate has no environment option, which fits its
            // description of checking serialized items.
            AddOption(ArgOptions.Include);
            AddOption(ArgOptions.Exclude);
            AddOption(ArgOptions.Fix);
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(ValidateTask task, ValidateArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // GetType gives the runtime type, so a subclass reports under its own name.
                await this.HandleTelemetryException(
                    config: args.Config,
                    operationName: this.GetType().Name,
                    exceptionMessage: exception.Message);

                // The command returns 0 only on success; failures reach the caller as the original
                // exception.
                throw;
            }

            return 0;
        }
    }
}
