/*
 * Checks the plugin specifications read from configuration. EnsureValidPlugins first rejects
 * duplicate package references by logging them and throwing DuplicatedPackageException. It then
 * logs a warning for each specification marked invalid and records it with the failed-plugin
 * service, and finally returns only the valid ones. Because the duplicate check throws, invalid
 * specifications are not reported while duplicates exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Exceptions;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.Plugin;
using Sitecore.DevEx.Configuration.Validation.Interfaces;

namespace Sitecore.DevEx.Configuration.Validation
{
    internal class PluginValidator : IPluginValidator
    {
        private readonly ILogger _logger;
        private readonly IFailedPluginService _failedPluginService;

        public PluginValidator(ILoggerFactory loggerFactory, IFailedPluginService failedPluginService)
        {
            _logger = LoggerFactoryExtensions.CreateLogger<PluginValidator>(loggerFactory);
            _failedPluginService = failedPluginService;
        }

        public IEnumerable<PluginInfo> EnsureValidPlugins(IEnumerable<PluginInfo> plugins)
        {
            // The input is materialised once, so both checks and the final filter see the same
            // list.
            List<PluginInfo> pluginInfos = plugins.ToList();

            EnsureNoDuplicates(pluginInfos);
            EnsureValidSpecifications(pluginInfos);

            return pluginInfos.FindAll(p => p.IsValidSpecification);
        }

        protected void EnsureValidSpecifications(IEnumerable<PluginInfo> nugetPackages)
        {
            foreach (var packageSpec in nugetPackages.ToList())
            {
                if (!packageSpec.IsValidSpecification)
                {
                    _logger.LogWarning(packageSpec.InvalidSpecificationMessage);
                    _logger.LogInformation(string.Empty);
                    _failedPluginService.AddFailedPlugin(packageSpec.NugetPackageSpec);
                }
            }
        }

        protected void EnsureNoDuplicates(IEnumerable<PluginInfo> nugetPackages)
        {
            List<PluginInfo> nugetList = nugetPackages.ToList();
            bool isUnique = true;
            List<string> duplicates = new();

            // The loop walks the original sequence while removals happen only in the working copy,
            // so removing entries does not disturb the enumeration.
            foreach (var packageSpec in nugetPackages)
            {
                if (nugetList.FindAll(p => p.NugetPackageSpec.StartsWith(packageSpec.Name + "@") || p.Name.Equals(packageSpec.Name)).Count > 1)
                {
                    duplicates.Add(packageSpec.Name);
                    isUnique = false;

                    // Remove the duplicate to ensure the message list does not contain duplicates.
                    _ = nugetList.RemoveAll(p => p.Name.Equals(packageSpec.Name));
                }
            }

            if (!isUnique)
            {
                _logger.LogError("Duplicate package references were found. You can only reference a single version of a NuGet package:");
                duplicates.ForEach(p => _logger.LogError(" * " + p + Environment.NewLine));
                _logger.LogError(string.Empty);
                _logger.LogError("You must remove duplicate references from sitecore.json to continue working with CLI.");

                // All duplicate names are logged before the single exception is thrown, so every
                // conflicting package is reported at once.
                throw new DuplicatedPackageException("Duplicate package references");
            }
        }
    }
}
