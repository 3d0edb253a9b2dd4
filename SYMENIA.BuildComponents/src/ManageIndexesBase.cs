/*
 * Shared base for index-related build tasks. It holds the Environment, Verbose and Indexes inputs
 * and turns them into an IndexSchemaArgs for a given config root path, which derived tasks pass to
 * their indexing task.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.Framework;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Extensibility.Indexing.Commands;
using Sitecore.DevEx.Extensibility.Indexing.Tasks;

namespace SYMENIA.BuildComponents
{
    public abstract class ManageIndexesBase : SitecoreCommandLineTaskBase
    {
        [Required]
        public string Environment { get; set; }

        public bool Verbose { get; set; }
        public string Indexes { get; set; }

        /// <summary>
        /// Indexes is a semicolon-separated list, so "a;;b" yields [a, b] with the empty segment
        /// dropped, and null gives an empty list.
        /// </summary>
        protected IndexSchemaArgs CreateIndexSchemaArgs(string sicRootPath)
        {
            var indexes = new List<string>((Indexes?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));

            return new IndexSchemaArgs
            {
                Config = sicRootPath,
                EnvironmentName = Environment,
                Indexes = indexes,
                Verbose = Verbose
            };
        }
    }
}
