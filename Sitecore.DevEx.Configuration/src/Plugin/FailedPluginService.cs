/*
 * Keeps the identifiers of plugin packages reported as failed so they can be queried later.
 * Identifiers compare case-insensitively, so "Foo" and "foo" count as the same plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.DevEx.Configuration.Plugin
{
    /// <inheritdoc />
    public class FailedPluginService : IFailedPluginService
    {
        private readonly ISet<string> _failedPlugins;
        /// <summary>
        /// Initializes a new instance of the <see cref="FailedPluginService"/> class.
        /// </summary>
        public FailedPluginService()
        {
            _failedPlugins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public void AddFailedPlugin(string packageIdentifier)
        {
            // The result of Add is discarded, so adding an identifier that is already present
            // changes nothing.
            _ = _failedPlugins.Add(packageIdentifier);
        }

        /// <inheritdoc />
        public bool IsFailed(string packageIdentifier)
        {
            return _failedPlugins.Contains(packageIdentifier);
        }
    }
}
