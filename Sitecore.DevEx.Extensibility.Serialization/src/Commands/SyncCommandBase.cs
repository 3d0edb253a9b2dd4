/*
 * Base for sync subcommands: each subclass fixes a sync direction at construction, and Handle
 * copies it onto the parsed arguments before running the sync task. If the task throws, the
 * config, the direction's name and the exception message go to HandleTelemetryException, and then
 * the original exception is rethrown. The command returns 0 only when the task finishes without
 * throwing.
 */
using JetBrains.Annotations;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
    /// <summary>
    /// Base class for sync commands.
    /// </summary>
    [UsedImplicitly]
    [ExcludeFromCodeCoverage]
    public abstract class SyncCommandBase :
        SubcommandBase<SyncTask, SyncArgs> 
    {
        /// <summary>
        /// Set once by the subclass constructor and never changed, so every run of one command
        /// instance uses the same direction.
        /// </summary>
        private readonly SyncDirection _direction;

        protected SyncCommandBase(string name, string description, SyncDirection direction, IServiceProvider container)
            : base(name, description, container)
        {
            _direction = direction;
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.Include);
            AddOption(ArgOptions.Exclude);
            AddOption(ArgOptions.WhatIf);
            AddOption(ArgOptions.SkipValidation);
            AddOption(ArgOptions.Force);
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
            AddOption(ArgOptions.UseDebugSignatures);
        }

        protected override async Task<int> Handle(SyncTask task, SyncArgs args)
        {
            // Set the sync direction.
            args.Direction = _direction;

            // The direction must be set before Execute, because the task reads it and the catch
            // block uses it as the telemetry operation name.
            try
            {
                await task.Execute(args).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                await this.HandleTelemetryException(
                    config: args.Config, 
                    operationName: args.Direction.ToString(), 
                    exceptionMessage: exception.Message);

                // A bare throw rethrows the original exception with its stack trace after
                // telemetry has been awaited.
                throw;
            }

            return 0;
        }
    }
}
