using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;

namespace SYMENIA.VSIX.Project
{
    internal static class SVSVSIXExtensions
    {
        /// <summary>
        /// Registers TService as a singleton whose implementation is found by name at runtime. The
        /// type name must be fully qualified within that assembly. A failed load throws from
        /// Assembly.Load before the null check is reached.
        /// </summary>
        public static IServiceCollection AddSingletonUsingReflection<TService>(this IServiceCollection serviceCollection, string assemblyName, string serviceClassName)
        {
            var asm = Assembly.Load(assemblyName);
            if (asm == null)
            {
                throw new ApplicationException($"Could not load assembly {assemblyName} to register service {typeof(TService).FullName}");
            }

            var type = asm.GetType(serviceClassName);
            if (type == null)
            {
                throw new ApplicationException($"Could not load type {serviceClassName} to register service {typeof(TService).FullName}");
            }

            serviceCollection.AddSingleton(typeof(TService), type);

            return serviceCollection;
        }

        /// <summary>
        /// Same as the generic overload, but registers the loaded type as its own service.
        /// </summary>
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

            serviceCollection.AddSingleton(type);

            return serviceCollection;
        }
    }
}
