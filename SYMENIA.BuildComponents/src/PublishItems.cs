/*
 * MSBuild task that publishes items to the named Environment. It resolves PublishTask from the
 * service container in the first callback, then issues publish calls built from the task's
 * properties in the second. Targets and Paths are semicolon-separated lists split before the try,
 * so empty segments are dropped and null yields an empty list. The second callback relies on the
 * first having assigned publishTask. Failures that escape ExecuteClientTask are logged with the
 * environment name and turn into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Build.Framework;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Extensibility.Publishing.Tasks;


namespace SYMENIA.BuildComponents
{
    public class PublishItems : SitecoreCommandLineTaskBase
    {
        [Required]
        public string Environment { get; set; }

        public bool RepublishItems { get; set; }
        public string Targets { get; set; }
        public string Languages { get; set; }
        public string Paths { get; set; }
        public string Verbose { get; set; }

        public override bool Execute()
        {
            PublishTask publishTask = null;

            // For example, Targets "web;;preview" becomes [web, preview].
            var targets = new List<string>((Targets?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));
            var paths = new List<string>((Paths?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));

            try
            {
                ExecuteClientTask(
                    () =>
                    {
                        publishTask = Services.Container.GetRequiredService<PublishTask>();
                    },
                    async (sicRootPath, cancellationToken) =>
                    {
                        // Each listed path gets its own publish call, awaited one after another so
                        // the calls never overlap. Paths "/a;/b" gives two calls that share every
                        // other option.
                        if(paths.Any())
                        {
                            foreach(string path in paths)
                            {
                                await publishTask
                                        .Execute(new PublishTaskOptions
                                        {
                                            Config = sicRootPath,
                                            EnvironmentName = Environment,
                                            Languages = Languages,
                                            Path = path,
                                            Republish = RepublishItems,
                                            Targets = targets
                                        })
                                        .ConfigureAwait(false);

                            }
                        }
                        else
                        {
                            // With no paths, the single call leaves Path unset.
                            await publishTask
                                .Execute(new PublishTaskOptions
                                {
                                    Config = sicRootPath,
                                    EnvironmentName = Environment,
                                    Languages = Languages,
                                    Republish = RepublishItems,
                                    Targets = targets
                                })
                                .ConfigureAwait(false);
                        }
                       


                    });
            }
            catch (Exception e)
            {
                // Only the message goes to the error log, while the stack trace is logged at low
                // importance.
                Log.LogError("Error publishing to '" + Environment + "': "+ e.Message);
                Log.LogMessage(MessageImportance.Low, e.StackTrace);
                
                return false;
            }

            return true;
        }
    }
}
