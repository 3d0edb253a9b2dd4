/*
 * Sends publish mutations, status queries and target listings as GraphQL requests to the
 * management API through the injected client. Each method first points the client at the given
 * environment, then runs a request and reads the named result field. BeginPublish picks the
 * multi-item or single-item mutation from PublishMode and builds that mutation's variables from
 * the options.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Publishing.Client.Models;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    internal class PublishProvider : IPublishProvider
    {
        /// <summary>
        /// The multi-item mutation accepts item IDs but no related or subItems flags.
        /// </summary>
        private const string _publishMutation = @"
mutation($path: String, $languages: [String] , $itemIds : [String], $republish : Boolean, $target : String) {
  publish(path: $path, languages: $languages, itemIds :$itemIds, republish :$republish, target :$target) {
    id
    processedCount
    stateCode
    stateName
  }
}";

        /// <summary>
        /// The single-item mutation takes related and subItems flags instead of item IDs.
        /// </summary>
        private const string _singleItemPublishMutation = @"
mutation($path: String, $languages: [String], $republish : Boolean, $target : String, $related: Boolean, $subItems: Boolean) {
  singleItemPublish(path: $path, languages: $languages, republish :$republish, target :$target, related :$related, subItems:$subItems) {
    id
    processedCount
    stateCode
    stateName
  }
}";

        private const string _publishStatusQuery = @"
query($id: String)
{
  publishingStatus(id: $id)
  {
    id
    processedCount
    stateCode
    stateName
  }
}";

        private const string _listOfTargetsQuery = @"
query{
  listOfTargets
}";

        private readonly ISitecoreApiClient _apiClient;

        public PublishProvider(ISitecoreApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<PublishingStatus> BeginPublish(
            EnvironmentConfiguration environmentConfig,
            PublishingOptions publishingOptions,
            string target,
            CancellationToken cancellationToken)
        {
            // The endpoint is stored on the client itself, so each method sets it before running
            // its request.
            _apiClient.Endpoint = environmentConfig;

            var request = new GraphQLRequest
            {
                Query = publishingOptions.PublishMode == PublishMode.MultiItems ? _publishMutation : _singleItemPublishMutation,
                Variables = BindPublishingOptionsToVariables(publishingOptions, target),
            };

            // The third argument is the response field to read, "publish" or "singleItemPublish",
            // and it must match the mutation chosen above.
            return await _apiClient.RunQuery<PublishingStatus>("/sitecore/api/management", request, publishingOptions.PublishMode == PublishMode.MultiItems ? "publish" : "singleItemPublish", cancellationToken);
        }

        public async Task<PublishingStatus> CheckPublishStatus(
            EnvironmentConfiguration environmentConfig,
            string publishId,
            CancellationToken cancellationToken)
        {
            _apiClient.Endpoint = environmentConfig;

            // The status is looked up only by the ID that BeginPublish returned.
            IDictionary<string, string> variables = new Dictionary<string, string>
            {
                { "id", publishId }
            };

            var request = new GraphQLRequest
            {
                Query = _publishStatusQuery,
                Variables = variables
            };

            return await _apiClient.RunQuery<PublishingStatus>(
              "/sitecore/api/management",
              request,
              "publishingStatus",
              cancellationToken);
        }

        public Task<IEnumerable<string>> GetListOfTargetsAsync(EnvironmentConfiguration environmentConfig, CancellationToken cancellationToken = default)
        {
            _apiClient.Endpoint = environmentConfig;

            var request = new GraphQLRequest
            {
                Query = _listOfTargetsQuery,
                Variables = new Dictionary<string, object>()
            };

            return _apiClient.RunQuery<IEnumerable<string>>("/sitecore/api/management", request, "listOfTargets", cancellationToken);
        }

        private IDictionary<string, object> BindPublishingOptionsToVariables(PublishingOptions publishingOptions, string target)
        {
            // Path and target are always sent, even when null. For example, the target is null
            // when the caller gave no targets.
            Dictionary<string, object> variables = new()
            {
                { "path", publishingOptions.PathToPublish },
                { "target", target },
            };

            // Languages are left out entirely when the list is null or empty.
            if (publishingOptions.LanguagesToPublish != null && publishingOptions.LanguagesToPublish.Any())
            {
                variables.Add("languages", publishingOptions.LanguagesToPublish);
            }

            // Item IDs are sent only in MultiItems mode, because the single-item mutation declares
            // no $itemIds. In SingleItem mode they are dropped.
            if (publishingOptions.ItemIds != null && publishingOptions.ItemIds.Any() && publishingOptions.PublishMode == PublishMode.MultiItems)
            {
                variables.Add("itemIds", publishingOptions.ItemIds);
            }

            // The related and subItems flags exist only on the single-item mutation.
            if (publishingOptions.PublishMode == PublishMode.SingleItem)
            {
                variables.Add("related", publishingOptions.Related);
                variables.Add("subItems", publishingOptions.SubItems);
            }

            variables.Add("republish", publishingOptions.Republish);

            // For example, SingleItem options with a path, two languages and Republish false yield
            // path, target, languages, related, subItems and republish set to false.
            return variables;
        }
    }
}
