/*
 * Adds registration helpers to IServiceCollection. One builds a singleton from the extension's
 * container. The other two register singletons whose types are found at run time by assembly and
 * type name, throwing ApplicationException when the type cannot be found.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;

namespace SYMENIA.VSIX.Project
{
    internal static class SVSVSIXExtensions
    {
        /// <summary>
        /// Registers T as a singleton created on the extension's container (SVSVSIXPackage.Container), so the
        /// IServiceProvider it is given answers the open solution's ISVSService.
        /// </summary>
        public static IServiceCollection AddOnExtensionContainer<T>(this IServiceCollection serviceCollection) where T : class =>
            serviceCollection.AddSingleton(c => ActivatorUtilities.CreateInstance<T>(SVSVSIXPackage.Container));

        public static IServiceCollection AddSingletonUsingReflection<TService>(this IServiceCollection serviceCollection, string assemblyName, string serviceClassName)
        {
            var asm = Assembly.Load(assemblyName);
            if (asm == null)
            {
                throw new ApplicationException($"Could not load assembly {assemblyName} to register service {typeof(TService).FullName}");
            }

            // serviceClassName must be the namespace-qualified type name; GetType returns null for
            // an unknown name, which becomes the ApplicationException below.
            var type = asm.GetType(serviceClassName);
            if (type == null)
            {
                throw new ApplicationException($"Could not load type {serviceClassName} to register service {typeof(TService).FullName}");
            }

            // Maps TService to the loaded type; the instance is built only when first resolved.
            serviceCollection.AddSingleton(typeof(TService), type);

            return serviceCollection;
        }

        public static IServiceCollection AddSingletonUsingReflection(this IServiceCollection serviceCollection, string assemblyName, string serviceClassName)
        {
            var asm = Assembly.Load(assemblyName);
            if (asm == null)
            {
                throw new ApplicationException($"Could not load assembly {assemblyName} to register service {serviceClassName}");
            }

            var type = asm.GetType(serviceClassName);
            if (type == null)
            {
                throw new ApplicationException($"Could not load type {serviceClassName} to register service");
            }

            // Registers the loaded type as its own service, so callers must resolve it by that
            // runtime type.
            serviceCollection.AddSingleton(type);

            return serviceCollection;
        }
    }
}
