/*
 * Rewrites a changed role's serialized file and then, if the role used to live at another path,
 * deletes the old file. Writing comes first, so a failed write leaves the old file in place rather
 * than leaving the role with no file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Services;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class UpdateRoleCommand : IRoleCommand, ICommandExecutable
    {
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [U] Role {RoleData.RoleName}", Color = ConsoleColor.Yellow };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }
        public string SerializedItemIdToRemove { get; set; }
        public RoleCommands RoleCommandType => RoleCommands.UpdateRole;

        public async Task ProcessAsync(IRoleSerializationFormatter formatter, ILogger logger)
        {
            // The parent folder is created first, so the file can be opened even when the role has
            // moved to a new folder.
            Directory.CreateDirectory(this.ParentRolePath);
            // FileMode.Create overwrites any existing file, and the block closes the new file
            // before the old path is compared and deleted.
            using (var writer = File.Open(this.RolePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await formatter.WriteSerializedRole(this.RoleData, writer);
            }

            // Null means the role stayed at the same path. A path naming the file just written, in
            // any casing (as a case-insensitive file system sees it), is kept.
            if (this.SerializedItemIdToRemove != null
                && !string.Equals(Path.GetFullPath(this.SerializedItemIdToRemove), Path.GetFullPath(this.RolePath), StringComparison.OrdinalIgnoreCase))
            {
                // Example: a role moved from Roles/Old.yml to Roles/New.yml gets New.yml written
                // and then Old.yml deleted. A value of roles/new.yml differs only in case, so that
                // file is left alone.
                File.Delete(this.SerializedItemIdToRemove);
            }
        }
    }
}
