/*
 * Defines the command-line options shared by the resource package commands, each pairing a long
 * and short alias with a typed argument; options built with a default factory still carry a value
 * when the flag is left off.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Diagnostics.CodeAnalysis;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.ResourcePackage
{
    [ExcludeFromCodeCoverage]
    internal static class ArgOptions
    {
        /// <summary>
        /// The default is read when the argument is parsed, so omitting the flag uses the process's
        /// working directory at that moment rather than at startup.
        /// </summary>
        internal static readonly Option Config = new Option(new[] {"--config", "-c"}, "Path to root sitecore.json directory (default: cwd)")
        {
            Argument = new Argument<string>(() => Environment.CurrentDirectory)
        };

        internal static readonly Option Include = new Option(new[] {"--include", "-i"}, "Module configurations to include. Wildcards and multiple values are allowed.")
        {
            Argument = new Argument<List<string>>(() => new List<string>())
        };

        /// <summary>
        /// Unlike Include and Exclude, Path has no default factory, so omitting it leaves no list
        /// at all rather than an empty one.
        /// </summary>
        internal static readonly Option Path = new Option(new[] { "--path", "-p" }, "Path to unicorn serialization folder")
        {
            Argument = new Argument<List<string>>()
        };

        internal static readonly Option Exclude = new Option(new[] {"--exclude", "-e"}, "Module configurations to explicitly exclude. Wildcards and multiple values are allowed.")
        {
            Argument = new Argument<List<string>>(() => new List<string>())
        };

        internal static readonly Option Verbose = new Option(new[] {"--verbose", "-v"}, "Write some additional diagnostic and performance data")
            {Argument = new Argument<bool>(() => false)};

        internal static readonly Option Trace = new Option(new[] {"--trace", "-t"}, "Write more additional diagnostic and performance data")
            {Argument = new Argument<bool>(() => false)};

        /// <summary>
        /// There is no default here, and the create task's Validate requires Output and appends
        /// ".dat", so "out" becomes "out.dat".
        /// </summary>
        internal static readonly Option Output = new Option(new[] {"--output", "-o"}, "Package path to output (will have extension added if not provided)")
        {
            Argument = new Argument<string>()
        };

        /// <summary>
        /// Only a long alias is declared.
        /// </summary>
        internal static readonly Option Overwrite = new Option(new[] {"--overwrite"}, "Allow overwriting an existing package")
        {
            Argument = new Argument<bool>()
        };
    }
}
