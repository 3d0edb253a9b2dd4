/*
 * MSBuild task that resolves RebuildIndexTask from the service container, then rebuilds the
 * indexes named in Indexes for Environment using args from CreateIndexSchemaArgs. The second
 * callback depends on the first having assigned the task.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Build.Framework;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Extensibility.Indexing.Commands;
using Sitecore.DevEx.Extensibility.Indexing.Tasks;

namespace SYMENIA.BuildComponents
{
    public class RebuildIndex : ManageIndexesBase
    {
        public override bool Execute()
        {
            RebuildIndexTask rebuildIndexTask = null;

            try
            {
                ExecuteClientTask(
                    ()=> {
                        rebuildIndexTask = Services.Container.GetRequiredService<RebuildIndexTask>();
                    },
                    async (sicRootPath, cancellationToken) =>
                    {
                        await rebuildIndexTask.Execute(CreateIndexSchemaArgs(sicRootPath)).ConfigureAwait(false);
                    });

                // Reached only when ExecuteClientTask returns without throwing. Any exception is
                // instead logged and yields false.
                return true;
            }
            catch (Exception e)
            {
                Log.LogError("Error rebuilding index: " + e.Message);
                Log.LogMessage(MessageImportance.Low, e.StackTrace);
                
                return false;
            }
        }
    }
}
