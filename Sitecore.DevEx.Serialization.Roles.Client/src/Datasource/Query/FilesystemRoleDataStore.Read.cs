using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query
{
    public partial class FilesystemRoleDataStore
    {
        /// <summary>
        /// Reads the role files of every module and returns those the predicate includes. A file
        /// that does not parse throws YamlFormatException; an included role whose name is not
        /// domain\role throws InvalidConfigurationException.
        /// </summary>
        public async Task<IEnumerable<IRoleData>> GetAllByPredicate(IRolePredicateConfiguration rolePredicate, CancellationToken cancellationToken)
        {
            var roles = new List<IRoleData>();
            foreach (var folder in _moduleConfigurations.Select(GetRootPathByModule).Distinct().Where(Directory.Exists))
            {
                foreach (var path in Directory.GetFiles(folder, "*" + _formatter.FileExtension, SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var role = await ReadSyncRole(path);
                    if (rolePredicate.Includes(role))
                    {
                        ValidateRole(role);
                        roles.Add(role);
                    }
                }
            }

            return roles;
        }

        /// <summary>
        /// "domain\role" gives "domain/role&lt;extension&gt;": one folder per domain, the same on
        /// every OS and for package entries.
        /// </summary>
        internal static string GetRoleRelativePath(IRoleData role, string extension) =>
            Path.Combine(role.RoleName.Split('\\')) + extension;
    }
}
