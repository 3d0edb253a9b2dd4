using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query
{
    public partial class ItemPackageRoleDataStore
    {
        /// <summary>
        /// Reads the roles under each module's "_roles" entry folder, where SyncAsync puts them,
        /// and returns those the predicate includes.
        /// </summary>
        public async Task<IEnumerable<IRoleData>> GetAllByPredicate(IRolePredicateConfiguration rolePredicate, CancellationToken cancellationToken)
        {
            var roles = new List<IRoleData>();
            foreach (var folder in _moduleConfigurations.Select(GetRootPathByModule).Distinct())
            {
                cancellationToken.ThrowIfCancellationRequested();
                roles.AddRange((await _itemPackage.ReadRoleData(folder)).Where(rolePredicate.Includes));
            }

            return roles;
        }
    }
}
