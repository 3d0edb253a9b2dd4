/*
 * Decides whether a serialization operation may run for a module. Only a pull into a module
 * flagged as external is refused, with a message naming the module namespace; every other
 * combination succeeds with an empty message.
 */
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public class ModuleGuard : IModuleGuard
    {
        /// <summary>
        /// Checks serialization operatons for module.
        /// </summary>
        /// <param name="moduleConfiguration"><see cref="ModuleConfiguration"/> instance.</param>
        /// <param name="direction"><see cref="SyncDirection"/> value (Pull/Push).</param>
        /// <returns><see cref="ModuleGuardResult"/> result.</returns>
        public ModuleGuardResult IsAllowed(ModuleConfiguration moduleConfiguration, SyncDirection? direction)
        {
            ModuleGuardResult result = new ModuleGuardResult();
            bool isExternal = IsRestrictedExternalModule(moduleConfiguration, direction);
            result.Success = !isExternal;
            result.Message = isExternal ? $"Pull operation is skipped for read-only module [{moduleConfiguration.Namespace}]" : string.Empty;
            return result;
        }

        private static bool IsRestrictedExternalModule(ModuleConfiguration moduleConfiguration, SyncDirection? direction)
        {
            // A null direction is allowed, and so is a push into an external module.
            return moduleConfiguration.IsExternal && direction.HasValue && direction.Value == SyncDirection.Pull;
        }
    }
}
