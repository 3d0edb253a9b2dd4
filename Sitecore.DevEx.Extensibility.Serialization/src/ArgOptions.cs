/*
 * Defines the shared command-line options for the serialization commands as static readonly
 * System.CommandLine option instances, each with its aliases, help text and, for some, a
 * default-value factory. Commands pick the fields they need and add them to their own option
 * lists, so one instance can appear on several commands. Several short aliases are reused across
 * fields (-s, -d, -p, -f), which works only as long as fields sharing an alias are never added to
 * the same command.
 */
using System.Diagnostics.CodeAnalysis;

namespace Sitecore.DevEx.Extensibility.Serialization
{
    /// <summary>
    /// Holds only field initializers with no logic of its own, and is excluded from code coverage
    /// measurement.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class ArgOptions
    {
        internal static readonly System.CommandLine.Option<System.Uri> Authority = new(
            new string[] { "--authority", "--auth" },
            "Identity authority for the environment, i.e. identity server or AAD tenant URL");

        internal static readonly System.CommandLine.Option<System.Uri> ContentManagementHost = new(
            new string[] { "--cm" },
            "Sitecore content management hostname to connect to");

        /// <summary>
        /// Nullable with no default factory, so the parsed value is null when the flag is absent,
        /// keeping "not given" apart from an explicit false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool?> ClientCredentials = new(
            new string[] { "--client-credentials" },
            "Use client credentials (for CI/CD, shared secret)");

        /// <summary>
        /// No default factory is set, so an omitted --client-id parses to null; the defaults named
        /// in the help text are not applied by this option.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> ClientId = new(
            new string[] { "--client-id" },
            "The OAuth ClientID to send. Defaults to 'Device' for device auth, and 'SitecoreCLIServer' for client credentials");

        internal static readonly System.CommandLine.Option<string> ClientSecret = new(
            new string[] { "--client-secret" },
            "The OAuth client secret to send. Only used for client credentials authentication.");

        /// <summary>
        /// Also nullable without a default, so absence stays distinguishable from an explicit
        /// false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool?> AllowWrite = new(
            new string[] { "--allow-write" },
            "Enables writing data to the environment");

        /// <summary>
        /// The factory runs during parsing when the option is omitted, so the default is the
        /// process working directory at that moment, not when the class was initialized.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> Config = new(
            new string[] { "--config", "-c" },
            () => System.Environment.CurrentDirectory,
            "Path to root sitecore.json directory (default: cwd)");

        /// <summary>
        /// No default factory: the 'default' name in the help text is not supplied here, and an
        /// omitted option parses to null.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> EnvironmentName = new(
            new string[] { "--environment-name", "-n" },
            "Named Sitecore environment to use. Default: 'default'.");

        internal static readonly System.CommandLine.Option<bool> Verbose = new(
            new string[] { "--verbose", "-v" },
            () => false,
            "Write some additional diagnostic and performance data");

        internal static readonly System.CommandLine.Option<bool> Trace = new(
            new string[] { "--trace", "-t" },
            () => false,
            "Write more additional diagnostic and performance data");

        /// <summary>
        /// The factory builds a new empty list each time it runs, so an omitted --include yields an
        /// empty list rather than null; Exclude below works the same way.
        /// </summary>
        internal static readonly System.CommandLine.Option<System.Collections.Generic.List<string>> Include = new(
            new string[] { "--include", "-i" },
            () => new System.Collections.Generic.List<string>(),
            "Module configurations to include. Wildcards and multiple values are allowed.");

        internal static readonly System.CommandLine.Option<System.Collections.Generic.List<string>> Exclude = new(
            new string[] { "--exclude", "-e" },
            () => new System.Collections.Generic.List<string>(),
            "Module configurations to explicitly exclude. Wildcards and multiple values are allowed.");

        internal static readonly System.CommandLine.Option<bool> WhatIf = new(
            new string[] { "--what-if", "-w" },
            () => false,
            "Lists commands that would be executed, without executing them");

        internal static readonly System.CommandLine.Option<bool> UseDebugSignatures = new(
            new string[] { "--use-debug-signatures" },
            () => false,
            "Use debug (un-hashed) item signatures to diagnose hash mismatches. Much slower.")
        {
            // Hidden from help output but still accepted on the command line.
            IsHidden = true
        };

        /// <summary>
        /// Shares -s with SkipPull and SourceEndpointName, so none of these three can be added to
        /// the same command.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> SkipValidation = new(
            new string[] { "--skip-validation", "-s" },
            () => false,
            "Skips filesystem integrity validation prior to syncing");

        /// <summary>
        /// The -f alias is also used by Package.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Fix = new(
            new string[] { "--fix", "-f" },
            () => false,
            "Execute possible fix operations when validating the serialized items");

        internal static readonly System.CommandLine.Option<bool> AllowFileChanges = new(
            new string[] { "--allow-file-changes" },
            () => false,
            "Don't stop watch if files change. May result in tree corruption if underlying state is changed; use only if some other program is touching serialized files that are not changing.");
             
        internal static readonly System.CommandLine.Option<bool> SkipPull = new(
            new string[] { "--skip-pull", "-s" },
            () => false,
            "Skips pulling data from Sitecore before starting the watcher");

        /// <summary>
        /// Uses the untyped Option with an explicit string argument of arity ExactlyOne, so --path
        /// must be followed by exactly one value; DiffPath below declares the same aliases as a
        /// separate instance.
        /// </summary>
        internal static readonly System.CommandLine.Option Path = new(
            new string[]
                { "--path", "-p" },
                "Item path to explain") { Argument = new System.CommandLine.Argument<string> { Arity = System.CommandLine.ArgumentArity.ExactlyOne } };

        /// <summary>
        /// No default factory: the 'master' in the help text is not set by this option, and an
        /// omitted value parses to null.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> Database = new(
            new string[] { "--database", "-d" },
            "Database of the item path to explain (default: master)");


        #region Diff arguments
        internal static readonly System.CommandLine.Option<bool> Push = new(
            new string[] { "--push" },
            () => false,
            "Applies the differences detected to the destination (diff + push)");

        /// <summary>
        /// ExactlyOne arity means --source is rejected by the parser unless a value follows it.
        /// </summary>
        internal static readonly System.CommandLine.Option SourceEndpointName = new(
            new string[] { "--source", "-s" },
            "Named Sitecore endpoint to use as a source for comparison.") { Argument = new System.CommandLine.Argument<string> { Arity = System.CommandLine.ArgumentArity.ExactlyOne } };

        internal static readonly System.CommandLine.Option DestinationEndpointName = new(
            new string[] { "--destination", "-d" },
            "Named Sitecore endpoint to use as a destination for comparison.") { Argument = new System.CommandLine.Argument<string> { Arity = System.CommandLine.ArgumentArity.ExactlyOne } };

        internal static readonly System.CommandLine.Option<string> DiffPath = new(
            new string[] { "--path", "-p" },
            "Item path to compare (instead of include/exclude)");

        internal static readonly System.CommandLine.Option<string> DiffSourceDatabase = new(
            new string[] { "--source-database" },
            "Source database (when used with --path)");

        internal static readonly System.CommandLine.Option<string> DiffDestinationDatabase = new(
            new string[] { "--destination-database" },
            "Destination database (when used with --path)");
        #endregion

        internal static readonly System.CommandLine.Option<string> Output = new(
            new string[] { "--output", "-o" },
            "Package path to output (will have extension added if not provided)");

        /// <summary>
        /// Unlike most bool options here it has no default factory; for a non-nullable bool an
        /// omitted flag still parses to false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Overwrite = new(
            new string[] { "--overwrite" },
            "Allow overwriting an existing package");

        internal static readonly System.CommandLine.Option<string> Package = new(
            new string[] { "--package", "-f" },
            "Package path to install from");

        /// <summary>
        /// Shares -p with Path and DiffPath.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Publish = new(
            new string[] { "--publish", "-p" },
            () => false,
            "Publish synced items. Not recommended to use with Publishing Service due to performance drop");

        /// <summary>
        /// The factory returns default, which is null for a List&lt;string&gt;, so an omitted
        /// --targets yields null rather than the empty list that Include and Exclude get.
        /// </summary>
        internal static readonly System.CommandLine.Option<System.Collections.Generic.List<string>> Targets = new(
            new string[] { "--targets", "--pt" },
            () => default,
            "Comma separated list of targets database to publish. Blank publishes to the default publishing target (first one in the list).");

        /// <summary>
        /// The alias -fr is a token of its own, distinct from the -f used by Fix and Package.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Force = new(
            new string[] { "--force", "-fr" },
            () => false,
            "Perform force sync. In case you have invalid includes.");
    }
}
