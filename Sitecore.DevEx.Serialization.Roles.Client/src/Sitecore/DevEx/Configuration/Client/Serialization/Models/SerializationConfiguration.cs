using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Client.Serialization.Models
{
    /// <summary>
    /// Serialization settings read with their defaults when the root configuration has none.
    /// </summary>
    public class SerializationConfiguration
    {
        private readonly SerializationRootConfiguration _configuration;

        public SerializationConfiguration(SerializationRootConfiguration configuration)
        {
            _configuration = configuration;
        }

        public bool RemoveOrphansForRolesWithFallback => _configuration?.RemoveOrphansForRoles ?? true;
    }
}
