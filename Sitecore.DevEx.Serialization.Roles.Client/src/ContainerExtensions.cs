/*
 * Registers the role serialization service, the role predicate configuration factory and the
 * module guard as transient services, so each resolution builds a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Diagnostics.CodeAnalysis;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Serialization.RolePredicate;
using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.Roles.Client
{
    [ExcludeFromCodeCoverage]
    public static class ContainerExtensions
    {
        public static IServiceCollection AddRoleSerialization(this IServiceCollection serviceCollection)
        {
            // TryAddTransient leaves any earlier registration for the same interface in place, so
            // a caller can substitute its own implementation by registering it first.
            serviceCollection.TryAddTransient<IRolesService, RolesService>();
            serviceCollection.TryAddTransient<IRolePredicateConfigurationFactory, RolePredicateConfigurationFactory>();
            serviceCollection.TryAddTransient<IModuleGuard, ModuleGuard>();

            return serviceCollection;
        }
    }
}
