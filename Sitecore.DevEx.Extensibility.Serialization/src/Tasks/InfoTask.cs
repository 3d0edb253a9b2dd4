/*
 * Prints a read-only summary of the serialization setup. Execute validates the options, resolves
 * the root configuration from the config path and loads the module configurations filtered by
 * Include and Exclude. It then writes each module with its subtrees, rules, excluded fields and
 * roles to the console. How much appears depends on the enabled log levels: Trace adds values that
 * equal their defaults and modules with empty sections, and Debug replaces rule, field and role
 * counts with full listings. A usage event is sent at the end only when telemetry is enabled in
 * settings.
 */
namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
  using Microsoft.Extensions.Logging;
  using Sitecore.DevEx.Client.Logging;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Configuration;
  using Sitecore.DevEx.Configuration.Models;
  using Sitecore.DevEx.Serialization;
  using Sitecore.DevEx.Serialization.Client;
  using Sitecore.DevEx.Serialization.Client.Configuration;
  using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
  using Sitecore.DevEx.Serialization.Models.Roles;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;

  public class InfoTask
  {
    private readonly ILoggerFactory                                       _loggerFactory;
    private readonly IRootConfigurationManager                            _rootConfigurationManager;
    private readonly ISerializationModuleConfigurationManager             _serializationConfigurationManager;
    private readonly ILogger<InfoTask>                                    _logger;
    private readonly IExternalPackageResolver                             _externalPackageResolver;
    private readonly ITelemetryClient                                     _telemetryClient;

    public InfoTask(ILoggerFactory loggerFactory, IRootConfigurationManager rootConfigurationManager, ISerializationModuleConfigurationManager serializationConfigurationManager, IExternalPackageResolver externalPackageResolver, ITelemetryClient telemetryClient)
    {
      // The logger is created before the other checks, and the null-conditional call makes a
      // missing factory throw ArgumentNullException for loggerFactory rather than a
      // NullReferenceException.
      this._logger = loggerFactory?.CreateLogger<InfoTask>() ?? throw new ArgumentNullException(nameof(loggerFactory));
      this._loggerFactory = loggerFactory;
      this._rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      this._serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
      this._externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
      this._telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(InfoTaskOptions options)
    {
      // Validation runs first, so invalid options stop the run before any configuration is read.
      options.Validate();

      var rootConfig = await this._rootConfigurationManager.ResolveRootConfiguration(options.Config);
      // A new ModuleGlobResolver is built on each call from the shared logger factory and the
      // external package resolver, and Include and Exclude are passed through to filter which
      // modules come back.
      var moduleConfigurations = await this._serializationConfigurationManager.ReadSerializationConfiguration(
        rootConfig,
        new ModuleGlobResolver(this._loggerFactory.CreateLogger<ModuleGlobResolver>(), this._externalPackageResolver),
        options.Include,
        options.Exclude
        );

      // The limit is printed only when it differs from the default or Trace logging is on.
      if (rootConfig.Serialization.DefaultMaxRelativeItemPathLength != SerializationRootConfiguration.MaxRelativeItemPathLengthDefault || this._logger.IsEnabled(LogLevel.Trace))
      {
        this._logger.LogConsoleInformation($"Maximum subtree-relative item path allowed: {rootConfig.Serialization.DefaultMaxRelativeItemPathLength}");
      }

      this.PrintModuleConfiguration(rootConfig, moduleConfigurations);

      // The root heading and list are skipped when there are no root exclusions; otherwise, below
      // Debug, PrintFieldsFilter would print a zero count under the heading.
      if (rootConfig.Serialization.ExcludedFields.Any())
      {
        this._logger.LogConsoleInformation("Excluded Fields From Default Serialization Config:", ConsoleColor.DarkCyan);
        this.PrintFieldsFilter(rootConfig.Serialization.ExcludedFields);
      }

      if (rootConfig.Settings.TelemetryEnabled)
      {
        await this._telemetryClient.Track("InfoCommand");
      }
    }

    /// <summary>
    /// Each module takes one of three shapes. With neither items nor roles it appears only as two
    /// Trace notes, one per missing section, and nothing at Information level. With roles but no
    /// subtrees it gets both the Trace note about items and the full block, with an empty Subtrees
    /// heading. With items it gets the full block.
    /// </summary>
    private void PrintModuleConfiguration(RootConfiguration rootConfiguration, SerializationModuleConfigurationCollection moduleConfigurations)
    {
      foreach (var module in moduleConfigurations)
      {
        if (module.Items.Includes.Count == 0)
        {
          this._logger.LogConsole(LogLevel.Trace, string.Empty);
          this._logger.LogConsole(LogLevel.Trace, module.Namespace, ConsoleColor.Green);
          this._logger.LogConsole(LogLevel.Trace, $"  File: {module.SourceIdentifier}", ConsoleColor.Gray);
          this._logger.LogConsole(LogLevel.Trace, "  contains no serialized item configuration", ConsoleColor.Yellow);
        }

        if (module.Roles.Count == 0)
        {
          this._logger.LogConsole(LogLevel.Trace, string.Empty);
          this._logger.LogConsole(LogLevel.Trace, module.Namespace, ConsoleColor.Green);
          this._logger.LogConsole(LogLevel.Trace, $"  File: {module.SourceIdentifier}", ConsoleColor.Gray);
          this._logger.LogConsole(LogLevel.Trace, "  contains no serialized roles configuration", ConsoleColor.Yellow);
        }

        if (module.Items.Includes.Count != 0 || module.Roles.Count != 0)
        {
          this._logger.LogConsoleInformation(string.Empty);
          this._logger.LogConsoleInformation(module.Namespace, ConsoleColor.Green);

          // Blank or whitespace-only descriptions are left out rather than printed as an empty
          // line.
          if (!string.IsNullOrWhiteSpace(module.Description))
          {
            this._logger.LogConsoleInformation(module.Description, ConsoleColor.White);
          }

          this._logger.LogConsoleVerbose($"  File: {module.SourceIdentifier}", ConsoleColor.Gray);
          // References are joined with commas, so references A and B print as "Depends on: A, B";
          // the line is omitted when there are none.
          if (module.References.Count > 0)
          {
            this._logger.LogConsoleVerbose($"  Depends on: {string.Join(", ", module.References)}", ConsoleColor.Gray);
          }

          this._logger.LogConsoleInformation("  Subtrees:", ConsoleColor.Gray);
          foreach (var spec in module.Items.Includes)
          {
            this.PrintSpec(rootConfiguration, spec);
          }

          // Per-module excluded fields and roles follow the subtrees, and both helpers print only
          // a count unless Debug is enabled.
          this.PrintFieldsFilter(module.Items.ExcludedFields);
          this.PrintRolesConfiguration(module.Roles);
        }
      }

      this._logger.LogConsoleInformation(string.Empty);
    }

    /// <summary>
    /// Builds the subtree header line, then prints each setting only where it differs from its
    /// default, or every setting under Trace.
    /// </summary>
    private void PrintSpec(RootConfiguration rootConfiguration, FilesystemTreeSpec spec)
    {
      var sb = new StringBuilder();
      sb.Append("    ");
      sb.Append(spec.Name);
      sb.Append(": ");
      // The database prefix is hidden for master (case-insensitive) unless Trace is on. A spec
      // named content with Path /sitecore/content prints "    content: /sitecore/content" for
      // master and "    content: web:/sitecore/content" for web.
      if (!spec.Database.Equals("master", StringComparison.OrdinalIgnoreCase) || this._logger.IsEnabled(LogLevel.Trace))
      {
        sb.Append(spec.Database);
        sb.Append(':');
      }

      sb.Append(spec.Path);

      this._logger.LogConsoleInformation(sb.ToString(), ConsoleColor.Cyan);
      // ItemAndDescendants is treated as the default scope and CreateUpdateAndDelete as the
      // default push mode, so only other values appear outside Trace.
      if (spec.Scope != TreeScope.ItemAndDescendants || this._logger.IsEnabled(LogLevel.Trace))
      {
        this._logger.LogConsoleInformation($"      Scope: {spec.Scope}", ConsoleColor.DarkGreen);
      }

      if (spec.AllowedPushOperations != AllowedPushOperations.CreateUpdateAndDelete || this._logger.IsEnabled(LogLevel.Trace))
      {
        this._logger.LogConsoleInformation($"      Push operations: {spec.AllowedPushOperations}", ConsoleColor.DarkGreen);
      }

      // A null Rules collection is handled like an empty one and produces only the Trace line
      // "Rules: none".
      if (spec.Rules != null && (spec.Rules.Count > 0))
      {
        this.PrintRules(spec);
      }
      else
      {
        this._logger.LogConsole(LogLevel.Trace, "      Rules: none", ConsoleColor.DarkCyan);
      }

      this._logger.LogConsole(LogLevel.Trace, $"      Path: {spec.PhysicalPath}", ConsoleColor.DarkGray);
      // The spec's limit is compared with the same root default that Execute prints, so a spec
      // shows its own limit only when it differs from the root value or Trace is on.
      if (spec.MaxRelativePathLength != rootConfiguration.Serialization.DefaultMaxRelativeItemPathLength || this._logger.IsEnabled(LogLevel.Trace))
      {
        this._logger.LogConsoleVerbose($"      Max relative path length: {spec.MaxRelativePathLength}", ConsoleColor.DarkGray);
      }
    }

    /// <summary>
    /// At Debug each rule prints up to three lines, one for each of scope, push operations and
    /// alias that it sets, and a rule that sets none of them prints nothing. Below Debug only the
    /// rule count is printed.
    /// </summary>
    private void PrintRules(TreeSpec spec)
    {

      if (this._logger.IsEnabled(LogLevel.Debug))
      {
        this._logger.LogConsoleVerbose("      Rules:", ConsoleColor.DarkCyan);
        foreach (FilesystemTreeSpecRule rule in spec.Rules)
        {
          if (rule.Scope != null)
          {
            this._logger.LogConsoleVerbose($"        {rule.Path}: scope {rule.Scope}", ConsoleColor.DarkCyan);
          }

          // A push-operation override is shown only when it is set and differs from the spec's own
          // value.
          if ((rule.AllowedPushOperations != null) && (rule.AllowedPushOperations != spec.AllowedPushOperations))
          {
            this._logger.LogConsoleVerbose($"        {rule.Path}: {rule.AllowedPushOperations}", ConsoleColor.DarkCyan);
          }

          if (!string.IsNullOrWhiteSpace(rule.Alias))
          {
            this._logger.LogConsoleVerbose($"        {rule.Path}: aliased to {rule.Alias}", ConsoleColor.DarkCyan);
          }
        }
      }
      else
      {
        this._logger.LogConsoleInformation($"      Rules: {spec.Rules.Count}", ConsoleColor.DarkCyan);
      }
    }

    /// <summary>
    /// At Debug the sequence is materialized once so it is not enumerated twice, and an empty list
    /// prints nothing. Below Debug the count is printed even when it is 0.
    /// </summary>
    private void PrintFieldsFilter(IEnumerable<FieldFilter> fieldsFilterConfiguration)
    {
      if (this._logger.IsEnabled(LogLevel.Debug))
      {
        var fieldFilters = fieldsFilterConfiguration.ToList();
        if (!fieldFilters.Any())
        {
          return;
        }

        this._logger.LogConsoleVerbose("      Excluded Fields:", ConsoleColor.Yellow);
        foreach (var fieldFilter in fieldFilters)
        {
          string message = string.IsNullOrWhiteSpace(fieldFilter.Description)
            ? $"        Field Id :{fieldFilter.FieldId}."
            : $"        Field Id :{fieldFilter.FieldId}: Description :{fieldFilter.Description}.";
          this._logger.LogConsoleVerbose(message, ConsoleColor.Yellow);
        }
      }
      else
      {
        this._logger.LogConsoleInformation($"      FieldsFilter Excludes: {fieldsFilterConfiguration.Count()}", ConsoleColor.Yellow);
      }
    }

    /// <summary>
    /// Debug lists each role's domain and pattern followed by a blank line; other levels print only
    /// the number of roles, for example "  Roles: 2".
    /// </summary>
    private void PrintRolesConfiguration(IList<RolePredicateItem> roles)
    {
      if (this._logger.IsEnabled(LogLevel.Debug))
      {
        this._logger.LogConsoleVerbose("  Roles:", ConsoleColor.Gray);
        foreach (var role in roles)
        {
          var indent = "    ";
          this._logger.LogConsoleVerbose(indent + "domain :" + role.Domain, ConsoleColor.Cyan);
          this._logger.LogConsoleVerbose(indent + "pattern:" + role.Pattern, ConsoleColor.Cyan);
          this._logger.LogConsoleInformation(string.Empty);
        }
      }
      else
      {
        this._logger.LogConsoleInformation($"  Roles: {roles.Count}", ConsoleColor.Gray);
      }
    }
  }
}
