/*
 * Sets up a project folder. It creates the .sitecore directory, writes the public JSON schemas
 * into .sitecore/schemas, and copies embedded templates for sitecore.json, .gitignore and VS Code
 * settings. Schema files are always rewritten, while each template is skipped if its target
 * already exists. Only when sitecore.json was freshly written does it add the default plugins,
 * pinned to the running tool's version.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Client.Tasks.Init
{
  public class InitTask
  {
    private const string _sitecoreDirectoryName = ".sitecore";

    private readonly PublicJsonSchemaManager _jsonSchemaManager;
    private readonly ILogger _logger;
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly IAssemblyService _assemblyService;

    public InitTask(
      ILogger<InitTask> logger,
      PublicJsonSchemaManager jsonSchemaManager,
      IRootConfigurationManager rootConfigurationManager,
      IAssemblyService assemblyService)
    {
      _jsonSchemaManager = jsonSchemaManager ?? throw new ArgumentNullException(nameof(jsonSchemaManager));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      _assemblyService = assemblyService ?? throw new ArgumentNullException(nameof(assemblyService));
    }

    public async Task Execute(InitTaskOptions options)
    {
      options.Validate();

      CreateSitecoreDirectory(options.RootDirectory);
      EmitPublicJsonSchemas(options.RootDirectory);

      var rootConfig = new FileInfo(Path.Combine(options.RootDirectory, "sitecore.json"));

      await WriteEmbeddedTemplate("sitecore.json.template", rootConfig, overwrite: false);
      await WriteEmbeddedTemplate(".gitignore.template", new FileInfo(Path.Combine(options.RootDirectory, ".gitignore")), overwrite: false);
      await WriteEmbeddedTemplate("vscode.settings.json.template", new FileInfo(Path.Combine(options.RootDirectory, ".vscode", "settings.json")), overwrite: false);

      // FileInfo caches Exists from its first read inside WriteEmbeddedTemplate, so this is still
      // false when the template was just written and true when an existing file was skipped.
      if (rootConfig.Exists == false)
      {
        await EmbedDefaultPlugins(rootConfig);
      }

      _logger.LogConsoleInformation("Initialization complete.", foregroundColor: ConsoleColor.Green);
    }

    private static void CreateSitecoreDirectory(string rootPath)
    {
      var sitecorePath = Path.Combine(rootPath, _sitecoreDirectoryName);

      if (Directory.Exists(sitecorePath) == false)
      {
        Directory.CreateDirectory(sitecorePath);
      }
    }

    private void EmitPublicJsonSchemas(string rootDirectory)
    {
      foreach (var schema in _jsonSchemaManager.GetPublicJsonSchemas())
      {
        // The path is built inside the loop, so with no schemas no schemas folder is created;
        // CreateDirectory does nothing if the folder exists.
        var schemasDir = Path.Combine(rootDirectory, _sitecoreDirectoryName, "schemas");
        Directory.CreateDirectory(schemasDir);

        var jsonPath = Path.Combine(schemasDir, $"{schema.Title}.schema.json");

        // WriteAllText replaces an existing schema file, unlike the templates.
        File.WriteAllText(jsonPath, schema.ToJson(Formatting.Indented));
        _logger.LogConsoleVerbose($"Wrote {jsonPath}", foregroundColor: ConsoleColor.Green);
      }
    }

    private async Task WriteEmbeddedTemplate(string name, FileInfo outputPath, bool overwrite)
    {
      if (overwrite == false && outputPath.Exists)
      {
        _logger.LogConsoleInformation($"Skipped existing file {outputPath.FullName}", foregroundColor: ConsoleColor.Gray);
        return;
      }

      // Creates missing parent folders, such as .vscode for settings.json.
      Directory.CreateDirectory(outputPath.DirectoryName);

      // The resource name is scoped by this type's namespace, so templates must be embedded under
      // InitTask's namespace.
      using (var embeddedResourceStream = GetType().Assembly.GetManifestResourceStream(GetType(), name))
      {
        if (embeddedResourceStream == null)
        {
          throw new InvalidOperationException($"Resource {name} did not exist.");
        }

        // CreateNew makes the write fail, rather than overwrite, if the file appears after the
        // existence check.
        using (var fileStream = new FileStream(outputPath.FullName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None))
        {
          await embeddedResourceStream.CopyToAsync(fileStream);
          _logger.LogConsoleVerbose($"Wrote {outputPath.FullName}", foregroundColor: ConsoleColor.Green);
        }
      }
    }

    private async Task EmbedDefaultPlugins(FileInfo outputPath)
    {
      // Reads back the sitecore.json the template just wrote.
      var rootConfiguration = await _rootConfigurationManager.ReadRootConfiguration(outputPath.FullName);


      string currentVersion = _assemblyService.GetCurrentAssemblyVersion();

      rootConfiguration.Plugins = Constants.DefaultPluginsCollection.Select(p => $"{p}@{currentVersion}").ToArray();
      await _rootConfigurationManager.SaveRootConfiguration(rootConfiguration);
    }
  }
}
