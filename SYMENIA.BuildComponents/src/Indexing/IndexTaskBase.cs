/*
 * Runs one indexing mutation against an environment's management GraphQL endpoint and logs each
 * index it returns. A subclass supplies only the mutation field name and the verb for the log
 * line; Run does the rest. Run first requires a project config and resolves the endpoint. It then
 * takes the requested index names, or fetches every index name when none are given. Finally it
 * sends the mutation with those names and logs one line per returned index, or two lines when
 * verbose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Extensibility.Indexing.Commands;

namespace Sitecore.DevEx.Extensibility.Indexing.Tasks
{
    /// <summary>
    /// Runs one indexing mutation on the named indexes (every index the environment lists when none
    /// are named) and logs the state each index reports back.
    /// </summary>
    public abstract class IndexTaskBase
    {
        /// <summary>
        /// The selection set shared by the listing query and the mutation; IndexInfo has a property
        /// for each of these five fields.
        /// </summary>
        private const string _fields = "name database state itemCount schemaPopulated";
        private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
        private readonly ISitecoreApiClient _apiClient;
        private readonly ILogger _logger;

        protected IndexTaskBase(IEnvironmentConfigurationProvider environmentConfigurationProvider, ISitecoreApiClient apiClient, ILoggerFactory loggerFactory)
        {
            _environmentConfigurationProvider = environmentConfigurationProvider;
            _apiClient = apiClient;
            // The logger category is the runtime subclass type, so each task logs under its own
            // name rather than the base class.
            _logger = loggerFactory.CreateLogger(GetType());
        }

        protected async Task Run(IndexSchemaArgs args, string mutation, string done)
        {
            // Checked before any endpoint lookup or network call, so a missing config fails
            // without side effects.
            if (string.IsNullOrWhiteSpace(args.Config))
            {
                throw new TaskValidationException($"Option {nameof(args.Config)} is required.");
            }

            // The endpoint is stored on the shared client, so both Query calls below go to this
            // environment; it must be set before them.
            _apiClient.Endpoint = await _environmentConfigurationProvider.GetEnvironmentConfigurationAsync(args.Config, args.EnvironmentName);
            // A null list makes "?.Count > 0" false, the same as an empty one, so both fall
            // through to the listing query. If that listing returns nothing, the mutation is still
            // sent with an empty name list.
            var names = args.Indexes?.Count > 0 ? args.Indexes.ToList()
                : (await Query("query { indexes { " + _fields + " } }", null, "indexes")).Select(i => i.Name).ToList();

            // For mutation "rebuildIndexes" this builds "mutation($names: [String]!) {
            // rebuildIndexes(names: $names) { name database state itemCount schemaPopulated } }".
            var request = "mutation($names: [String]!) { " + mutation + "(names: $names) { " + _fields + " } }";
            // The result field passed is the mutation name, because the mutation's payload sits
            // under that key.
            foreach (var index in await Query(request, new Dictionary<string, object> { ["names"] = names }, mutation))
            {
                // The verb comes from the subclass, giving lines like "Rebuilt <name>".
                _logger.LogInformation($"{done} {index.Name}");
                if (args.Verbose)
                {
                    _logger.LogInformation($"  database {index.Database}, state {index.State}, {index.ItemCount} items, schema {(index.SchemaPopulated ? "populated" : "not populated")}");
                }
            }
        }

        /// <summary>
        /// Every request goes to the fixed management path. Null variables become an empty
        /// dictionary, and a null result becomes an empty list, so the callers' Select and foreach
        /// never see null.
        /// </summary>
        private async Task<List<IndexInfo>> Query(string query, Dictionary<string, object> variables, string field) =>
            await _apiClient.RunQuery<List<IndexInfo>>("/sitecore/api/management", new GraphQLRequest { Query = query, Variables = variables ?? new Dictionary<string, object>() }, field)
            ?? new List<IndexInfo>();

        private class IndexInfo
        {
            public string Name { get; set; }
            public string Database { get; set; }
            public string State { get; set; }
            public int ItemCount { get; set; }
            public bool SchemaPopulated { get; set; }
        }
    }

    public class PopulateSchemaTask : IndexTaskBase
    {
        public PopulateSchemaTask(IEnvironmentConfigurationProvider environmentConfigurationProvider, ISitecoreApiClient apiClient, ILoggerFactory loggerFactory)
            : base(environmentConfigurationProvider, apiClient, loggerFactory)
        {
        }

        /// <summary>
        /// Asks the endpoint to populate the managed schema of the chosen indexes.
        /// </summary>
        public Task Execute(IndexSchemaArgs args) => Run(args, "populateManagedSchema", "Populated the managed schema of");
    }

    public class RebuildIndexTask : IndexTaskBase
    {
        public RebuildIndexTask(IEnvironmentConfigurationProvider environmentConfigurationProvider, ISitecoreApiClient apiClient, ILoggerFactory loggerFactory)
            : base(environmentConfigurationProvider, apiClient, loggerFactory)
        {
        }

        /// <summary>
        /// Asks the endpoint to rebuild the chosen indexes.
        /// </summary>
        public Task Execute(IndexSchemaArgs args) => Run(args, "rebuildIndexes", "Rebuilt");
    }
}
