/*
 * Wraps a settable sequence of IRoleData values in one result object.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class SyncedRolesResult
    {
        /// <summary>
        /// Stays null until assigned, because no default collection is created.
        /// </summary>
        public IEnumerable<IRoleData> RolesData { get; set; }
    }
}
