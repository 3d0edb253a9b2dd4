/*
 * Holds the option objects the built-in commands attach to parse their flags. Each is created once
 * when the class is first used and shared by every command that adds it. An option with a default
 * factory gets that value when the flag is absent. One without gets its type's default: false for
 * bool, and null for the string, Uri and bool? ones.
 */
namespace Sitecore.DevEx.Client.Cli
{
    /// <summary>
    /// Options of the built-in commands, named as the plugins name theirs; one instance may sit on
    /// several commands.
    /// </summary>
    internal static class ArgOptions
    {
        /// <summary>
        /// The factory runs only when the flag is missing, so it takes the working directory at
        /// parse time, not at startup.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> Config = new(
            new[] { "--config", "-c" },
            () => System.Environment.CurrentDirectory,
            "Path to root sitecore.json directory (default: cwd)");

        /// <summary>
        /// No default factory, so an absent flag gives null; GetEnvironmentConfigurationAsync then
        /// uses the project's default environment for a null or blank name.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> EnvironmentName = new(
            new[] { "--environment-name", "-n" },
            "Named Sitecore environment to use. Default: 'default'.");

        internal static readonly System.CommandLine.Option<bool> Verbose = new(
            new[] { "--verbose", "-v" },
            () => false,
            "Write some additional diagnostic and performance data");

        /// <summary>
        /// Separate from Verbose; each defaults to false independently.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Trace = new(
            new[] { "--trace", "-t" },
            () => false,
            "Write more additional diagnostic and performance data");

        internal static readonly System.CommandLine.Option<string> RootDirectory = new(
            new[] { "--root-directory" },
            () => System.Environment.CurrentDirectory,
            "Project folder to initialize (default: cwd)");

        /// <summary>
        /// Typed as Uri, so the text is converted while parsing instead of later as a string.
        /// </summary>
        internal static readonly System.CommandLine.Option<System.Uri> Authority = new(
            new[] { "--authority", "--auth" },
            "Identity authority for the environment, i.e. identity server or AAD tenant URL");

        internal static readonly System.CommandLine.Option<System.Uri> ContentManagementHost = new(
            new[] { "--cm" },
            "Sitecore content management hostname to connect to");

        /// <summary>
        /// Nullable with no default, so null means the flag was not given, which differs from an
        /// explicit false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool?> ClientCredentials = new(
            new[] { "--client-credentials" },
            "Use client credentials (for CI/CD, shared secret)");

        internal static readonly System.CommandLine.Option<string> ClientId = new(
            new[] { "--client-id" },
            "The OAuth ClientID to send. Defaults to 'Device' for device auth, and 'SitecoreCLIServer' for client credentials");

        internal static readonly System.CommandLine.Option<string> ClientSecret = new(
            new[] { "--client-secret" },
            "The OAuth client secret to send. Only used for client credentials authentication.");

        /// <summary>
        /// Nullable like ClientCredentials, so an omitted flag can be told apart from false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool?> AllowWrite = new(
            new[] { "--allow-write" },
            "Enables writing data to the environment");

        /// <summary>
        /// Plain bool with no factory, so an absent flag reads as false.
        /// </summary>
        internal static readonly System.CommandLine.Option<bool> Insecure = new(
            new[] { "--insecure" },
            "Allow plain http to the authority (client credentials)");

        internal static readonly System.CommandLine.Option<string> Ref = new(
            new[] { "--ref" },
            "Name of the environment whose authority and credentials this environment uses");

        internal static readonly System.CommandLine.Option<string> Audience = new(
            new[] { "--audience" },
            "Audience to request the token for");

        internal static readonly System.CommandLine.Option<bool> AsDefault = new(
            new[] { "--as-default" },
            "Make this environment the default one");

        /// <summary>
        /// Shares the "-n" alias with EnvironmentName; the two are told apart only by which command
        /// they are added to.
        /// </summary>
        internal static readonly System.CommandLine.Option<string> PluginName = new(
            new[] { "--name", "-n" },
            "Plugin (NuGet package) name");

        internal static readonly System.CommandLine.Option<string> PluginVersion = new(
            new[] { "--version" },
            "Plugin version (default: the newest for add, the program's version for init)");

        internal static readonly System.CommandLine.Option<bool> Overwrite = new(
            new[] { "--overwrite" },
            "Replace an installed plugin of another version");
    }
}
