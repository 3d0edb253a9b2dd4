/*
 * Contract for reading roles by predicate, planning sync commands and applying them. Callers plan
 * with SyncAsync, which returns a queue of commands, and then pass that same queue to
 * CommitSynchronizationAsync. GetAllByPredicate is the read that planning uses and that callers
 * can use directly.
 */
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Client.Configuration;

namespace Sitecore.DevEx.Serialization.Roles.Client.Query
{
    public interface IRoleDataStore
    {
        Task<IEnumerable<IRoleData>> GetAllByPredicate(IRolePredicateConfiguration rolePredicate, CancellationToken cancellationToken);

        Task<Queue<IRoleCommand>> SyncAsync(IEnumerable<IRoleData> sourceRoles, SerializationModuleConfiguration moduleConfiguration, IRolePredicateConfiguration rolePredicate);

        /// <summary>
        /// Applies the queued commands and returns how many were applied.
        /// </summary>
        Task<int> CommitSynchronizationAsync(Queue<IRoleCommand> roles, string identifier);
    }
}
