/*
 * A planned role creation whose processing writes the role into an item package instead of onto
 * the file system. It reports itself as a creation with the same console message as the
 * file-system command.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Services;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class AddRoleToPackageCommand : IRoleCommand, ICommandExecutable
    {
        /// <summary>
        /// Supplied at construction, so every ProcessAsync call on this instance writes into this
        /// same package.
        /// </summary>
        private readonly IItemPackage _itemPackage;
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [A] Role {RoleData.RoleName}", Color = ConsoleColor.Green };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }

        public AddRoleToPackageCommand(IItemPackage itemPackage)
        {
            _itemPackage = itemPackage;
        }

        public RoleCommands RoleCommandType => RoleCommands.CreateRole;

        /// <summary>
        /// RolePath and RoleData go straight to the package's WriteRoleData, and no file-system
        /// folder is created here, unlike in AddRoleCommand.
        /// </summary>
        public async Task ProcessAsync(IRoleSerializationFormatter formatter, ILogger logger) => 
            await _itemPackage.WriteRoleData(RolePath, RoleData);
    }
}
