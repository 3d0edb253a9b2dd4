/*
 * Holds the commands planned for one module, in their queued order, together with that module's
 * source identifier.
 */
using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class SyncRoleResult
    {
        public Queue<IRoleCommand> Commands { get; set; }
        public string SourceIdentifier { get; set; }
    }
}
