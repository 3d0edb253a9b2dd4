/*
 * Reads roles from the Sitecore management GraphQL endpoint, plans the changes needed to match a
 * set of source roles, and sends those changes back. SyncAsync first loads the destination roles
 * the predicate matches. It then loads a wider snapshot covering every domain that those roles'
 * parents and the predicate name. Each source role goes through ExtractCommand, which queues add,
 * assign and unassign commands, and EvaluateOrphans can add removals. The resulting queue is the
 * only state passed on to CommitSynchronizationAsync, which sends it as one mutation and logs each
 * result.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Logging;
using Sitecore.DevEx.Serialization.CorePredicate.Interfaces;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Sc.Execution;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using Sitecore.DevEx.Serialization.RolePredicate;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query
{
    public class RoleDataStore : IRoleDataStore
    {
        /// <summary>
        /// The query asks only for name, parent roles and serialized item id, and ExtractCommand
        /// and EvaluateOrphans work from these fields.
        /// </summary>
        private const string _serializationRolesFragment = @"
query($predicates:[PredicateGraphType]){
    roles(predicates:$predicates)
    {
        roleName,
        memberOfRoles,
        serializedItemId
    }
}";

        /// <summary>
        /// Each result carries a success flag, a name and log messages, which
        /// CommitSynchronizationAsync logs under a scope named after that result.
        /// </summary>
        private const string _roleMutation = @"
mutation($commands: [RoleCommandGraphType]) {
  pushCommands(commands: $commands) {
    success,
    name,
    messages{
        logLevel, 
      eventID{
            id,
        name
      },
      message
    }
  }
}";

        /// <summary>
        /// Used as the Pattern of every domain-wide predicate built in GetDestinationRoleSnapshot.
        /// </summary>
        private const string _wildCard = ".";
        private readonly ISitecoreApiClient _apiClient;
        private readonly ILogger _logger;

        public RoleDataStore(ISitecoreApiClient apiClient, ILogger<RoleDataStore> logger)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Sends the predicate list as the "predicates" variable and reads the "roles" field of the
        /// response. The result is materialised into a list, so the logged count and the returned
        /// roles come from a single request.
        /// </summary>
        public async Task<IEnumerable<IRoleData>> GetAllByPredicate(IRolePredicateConfiguration rolePredicate, CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();

            var queryVariables = new Dictionary<string, object>
            {
                { "predicates", rolePredicate.Predicates }
            };

            var payload = new GraphQL.Common.Request.GraphQLRequest
            {
                Query = _serializationRolesFragment,
                Variables = queryVariables,
            };

            var items = (await _apiClient.RunQuery<IEnumerable<IRoleData>>("/sitecore/api/management", payload, "roles", cancellationToken)).ToList();
            _logger.LogTrace($"Roles: Loaded by predicate in {sw.ElapsedMilliseconds}ms ({items.Count} roles).");
            return items;
        }

        public async Task<Queue<IRoleCommand>> SyncAsync(IEnumerable<IRoleData> sourceRoles, SerializationModuleConfiguration moduleConfiguration, IRolePredicateConfiguration rolePredicate)
        {
            // The snapshot below is built from this list, so it must be loaded first. This list is
            // also changed during planning so that later source roles see roles and parents queued
            // for earlier ones.
            var filteredDestinationRoles = (await GetAllByPredicate(rolePredicate, CancellationToken.None)).ToList();
            var destinationStoreSnapshot = (await GetDestinationRoleSnapshot(filteredDestinationRoles, rolePredicate, CancellationToken.None)).ToList();

            var results = new Queue<IRoleCommand>();
            var roles = sourceRoles.ToList(); // Create a copy of the list in order to prevent modifications of the original collection

            foreach (var role in roles)
            {
                ExtractCommand(role, filteredDestinationRoles, destinationStoreSnapshot, results);
            }

            // Orphans are evaluated only after every source role is planned, so removals come
            // after all add, assign and unassign commands in the queue.
            if (rolePredicate.RemoveOrphans)
            {
                EvaluateOrphans(roles, filteredDestinationRoles, results, rolePredicate);
            }

            return results;
        }

        /// <summary>
        /// An empty queue returns 0 without any request. Otherwise the return value is the number
        /// of commands queued, not the number of results that succeeded.
        /// </summary>
        public async Task<int> CommitSynchronizationAsync(Queue<IRoleCommand> roles, string identifier)
        {
            if (roles.Count == 0)
            {
                return 0;
            }

            var queryVariables = new Dictionary<string, object>
            {
                { "commands", roles.Select(x => new Command { ParentRoleData = x.ParentRoleData, RoleData = x.RoleData, RoleCommandType = x.RoleCommandType }) }
            };

            var payload = new GraphQL.Common.Request.GraphQLRequest
            {
                Query = _roleMutation,
                Variables = queryVariables,
            };

            var items = (await _apiClient.RunQuery<IList<OperationResult>>("/sitecore/api/management", payload, "pushCommands", CancellationToken.None));
            foreach (var result in items)
            {
                using (_logger.BeginScope(result.Name))
                { 
                    foreach (var message in result.Messages)
                    {
                        // Information messages are written in green. Every other level is passed
                        // on with its own level.
                        if (message.LogLevel == LogLevel.Information)
                        {
                            _logger.LogConsoleInformation(message.Message, ConsoleColor.Green);
                        }
                        else
                        {
                            _logger.LogConsole(message.LogLevel, message.Message);
                        }
                    }
                }

                // The check runs after this result's messages are logged. Results after the first
                // failed one are neither logged nor checked.
                if (!result.Success)
                {
                    throw new SitecoreCommandExecutionException(result);
                }
            }

            return roles.Count;
        }

        /// <summary>
        /// The candidates are every parent named by a source role plus every destination role name.
        /// They are deduplicated ignoring case and wrapped as name-only role data. A candidate is
        /// kept only if the predicate includes it and no source role has that name. Example: source
        /// [A with no parents] and destination [A, B] give candidates A and B. A is known, so one
        /// RemoveRoleCommand is queued for B, if Includes accepts it.
        /// </summary>
        internal void EvaluateOrphans(IEnumerable<IRoleData> roles, IEnumerable<IRoleData> destinationRoles, Queue<IRoleCommand> results, IRolePredicateConfiguration predicateConfiguration)
        {
            var rolesList = roles.ToList();
            // Names are matched ignoring case, as in ExtractCommand.
            var knownRoles = rolesList.Select(role => role.RoleName);
            var destinationOrphans = rolesList.SelectMany(role => role.MemberOfRoles ?? Enumerable.Empty<string>())
                .Concat(destinationRoles.Select(role => role.RoleName))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(role => new SerializedRoleData { RoleName = role })
                .Where(predicateConfiguration.Includes)
                .Where(role => !knownRoles.Contains(role.RoleName, StringComparer.OrdinalIgnoreCase)); // make sure role itself is possibly known role, not orphan

            foreach (var destinationOrphan in destinationOrphans)
            {
                results.Enqueue(new RemoveRoleCommand { RoleData = destinationOrphan });
            }
        }

        /// <summary>
        /// A role or parent counts as existing if either the snapshot or the working list holds it,
        /// ignoring case. Missing roles are queued for adding and put into the working list.
        /// Example: source A has parents [P, Q] and destination A has [Q, R]. P is missing, so
        /// Assign A to P is queued and A becomes [Q, R, P]. Q is already there and needs nothing. R
        /// is not in the source, so Unassign R is queued.
        /// </summary>
        private void ExtractCommand(IRoleData role, List<IRoleData> filteredDestinationRoles, IList<IRoleData> destinationStoreSnapshot, Queue<IRoleCommand> results)
        {
            var name = role.RoleName;

            bool RoleExists(string roleName) =>
                destinationStoreSnapshot.Any(x => x.RoleName.Equals(roleName, StringComparison.OrdinalIgnoreCase)) ||
                filteredDestinationRoles.Any(x => x.RoleName.Equals(roleName, StringComparison.OrdinalIgnoreCase));


            if (!RoleExists(name))
            {
                var addRoleData = new SerializedRoleData { RoleName = name, MemberOfRoles = new List<string>() };
                results.Enqueue(new AddRoleCommand { RoleData = addRoleData });
                // Adding the new role here lets the lookup below find it and stops later source
                // roles from queuing it again.
                filteredDestinationRoles.Add(addRoleData);
            }

            var targetRole = filteredDestinationRoles.First(x => x.RoleName.Equals(name, StringComparison.OrdinalIgnoreCase));

            // These are the parents the source role should end up with.
            var currentTargetParents = role.MemberOfRoles?.ToArray() ?? Array.Empty<string>();

            // These are the destination's parents before any change. They stay fixed for the
            // orphan check, while targetParents grows as assignments are queued.
            var serializedParents = targetRole.MemberOfRoles ?? Enumerable.Empty<string>();
            var targetParents = serializedParents;

            foreach (var serializedMemberRoleName in currentTargetParents)
            {
                var serializedMemberRole = new SerializedRoleData { RoleName = serializedMemberRoleName };

                if (!RoleExists(serializedMemberRoleName))
                {
                    results.Enqueue(new AddRoleCommand { RoleData = serializedMemberRole });
                    filteredDestinationRoles.Add(serializedMemberRole);
                }

                if (!targetParents.Any(x => x.Equals(serializedMemberRoleName, StringComparison.OrdinalIgnoreCase)))
                {
                    // A new role object keeps the name and item id and appends the parent. The
                    // role already in the list is replaced rather than edited.
                    var updatedTargetRole = new SerializedRoleData(targetRole.RoleName, targetParents.Append(serializedMemberRoleName).ToArray(), targetRole.SerializedItemId);

                    results.Enqueue(new AssignRoleCommand { RoleData = updatedTargetRole, ParentRoleData = serializedMemberRole });

                    var index = filteredDestinationRoles.FindIndex(r => r.RoleName.Equals(targetRole.RoleName, StringComparison.OrdinalIgnoreCase));
                    filteredDestinationRoles[index] = updatedTargetRole;
                    // Updating targetParents means a parent listed twice in the source is assigned
                    // only once.
                    targetParents = updatedTargetRole.MemberOfRoles;
                }
            }

            // Orphans are measured against the parents from before this call, so a parent just
            // assigned is never unassigned.
            var orphans = serializedParents.Where(parent => !currentTargetParents.Contains(parent, StringComparer.OrdinalIgnoreCase)).ToArray();

            foreach (var orphan in orphans)
            {
                results.Enqueue(new UnassignRoleCommand { RoleData = targetRole, ParentRoleData = new SerializedRoleData { RoleName = orphan } });
            }
        }

        /// <summary>
        /// Collects domains from two places: the part before the backslash of every parent of the
        /// filtered destination roles, and every predicate's domain. It removes duplicates
        /// (case-sensitive by default) and queries each domain with the "." pattern. This lets
        /// RoleExists see parents that the original predicate did not match.
        /// </summary>
        private async Task<IEnumerable<IRoleData>> GetDestinationRoleSnapshot(IEnumerable<IRoleData> filteredDestinationRoles, IEnumerablePredicate<RolePredicateItem> rolePredicate, CancellationToken cancellationToken)
        {
            var predicateDestinationRoles = new List<string>();

            var traversedParents = filteredDestinationRoles.SelectMany(x => x.MemberOfRoles ?? Enumerable.Empty<string>()).Select(ExtractDomain);
            predicateDestinationRoles.AddRange(traversedParents);
            predicateDestinationRoles.AddRange(rolePredicate.Predicates.Select(x => x.Domain));

            var mappedPredicates = new RolePredicateConfiguration(predicateDestinationRoles
                    .Distinct()
                    .Select((domain) => new RolePredicateItem { Pattern = _wildCard, Domain = domain }), true);

            return await GetAllByPredicate(mappedPredicates, cancellationToken);
        }

        internal static string ExtractDomain(string roleName)
        {
            // "sitecore\Author" yields "sitecore". A name with no backslash is returned whole.
            return roleName.Split('\\').First();
        }
    }
}
