/*
 * MSBuild task that resolves PopulateSchemaTask from the service container in the first callback
 * and runs it in the second, using args built from the config root path. The second callback
 * relies on the first having already assigned the task. Any exception that escapes
 * ExecuteClientTask is logged, and the task then reports failure by returning false.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Extensibility.Indexing.Tasks;

namespace SYMENIA.BuildComponents
{
    public class PopulateIndexSchema : ManageIndexesBase
    {
        public override bool Execute()
        {
            PopulateSchemaTask populateSchemaTask = null;

            try
            {
                ExecuteClientTask(
                    () =>
                    {
                        populateSchemaTask = Services.Container.GetRequiredService<PopulateSchemaTask>();
                    },
                    async (sicRootPath, cancellationToken) =>
                    {
                        await populateSchemaTask.Execute(CreateIndexSchemaArgs(sicRootPath)).ConfigureAwait(false);
                    });
            }
            catch(Exception e)
            {
                Log.LogError("Error populating schema: " + e.Message);
                Log.LogMessage(MessageImportance.Low, e.StackTrace);
                
                return false;
            }
            return true;
        }
    }
}
