/*
 * Holds and validates the settings for a sync run: config, environment, direction, several flags,
 * an optional list of targets and a cancellation token. ValidateOptions requires Config, defaults
 * EnvironmentName to "default", and rejects a Targets list that repeats any entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class SyncTaskOptions : TaskOptionsExpressionsBase
    {
        public string Config { get; set; }
        public string EnvironmentName { get; set; }

        [ExcludeFromCodeCoverage]
        public SyncDirection Direction { get; set; }

        [ExcludeFromCodeCoverage]
        public bool WhatIf { get; set; }

        [ExcludeFromCodeCoverage]
        public bool Force { get; set; }

        [ExcludeFromCodeCoverage]
        public bool SkipValidation { get; set; }

        [ExcludeFromCodeCoverage]
        public bool UseDebugSignatures { get; set; }

        [ExcludeFromCodeCoverage]
        public bool Publish { get; set; }

        [ExcludeFromCodeCoverage]
        public List<string> Targets { get; set; }

        [ExcludeFromCodeCoverage]
        public CancellationToken CancellationToken { get; set; }

        public override void ValidateOptions()
        {
            Require(nameof(Config));
            Default(nameof(EnvironmentName), "default");

            ValidateTargets(Targets);
        }

        private void ValidateTargets(IEnumerable<string> targets)
        {
            // A null or empty list means no targets were given, and it passes validation.
            if (targets == null || !targets.Any())
            {
                return;
            }

            // Grouping uses plain string equality, which is case-sensitive, so "web" and "Web" are
            // not duplicates. For example, ["a","b","a","b","c"] yields the duplicates "a" and
            // "b", and the message lists "a, b".
            var duplicates = targets
                .GroupBy(x => x)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key)
                .ToList();

            if (duplicates.Any())
            {
                throw new TaskValidationException($"Option {nameof(Targets)} contains duplicates for {string.Join(", ", duplicates)}");
            }
        }
    }
}
