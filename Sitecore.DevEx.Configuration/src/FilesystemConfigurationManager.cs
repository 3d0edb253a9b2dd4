/*
 * Finds, reads and writes a project's sitecore.json root configuration and its companion
 * .sitecore/user.json file in the same folder. A lookup starts from a directory and climbs through
 * its parents until sitecore.json is found. A read deserializes the root file, layers the user
 * file over it, and stores the result in one RootConfiguration field that later reads and cached
 * resolves reuse. A save validates and serializes into memory before any file is touched. When a
 * path is known, two read-only converters are added: one gives each parsed endpoint a callback
 * that writes token changes back to disk, the other handles deprecated settings names.
 */
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.JsonSettingsStrategy;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.JsonSettings;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration
{
  public class FilesystemConfigurationManager : IRootConfigurationManager
  {
    private readonly ILoggerFactory _loggerFactory;
    private readonly IAuthenticationProviderFactory _factory;
    /// <summary>
    /// The single RootConfiguration this manager fills. Every read copies into it rather than
    /// replacing it, so a caller holding a returned instance also sees later reads and token-driven
    /// reloads.
    /// </summary>
    private RootConfiguration _configuration;
    private readonly ILogger<FilesystemConfigurationManager> _logger;
    private readonly ISerializer<JsonSerializerSettings, JsonConverter> _serializer;
    /// <summary>
    /// Consulted only by the single-argument ResolveRootConfiguration. The constructor sets
    /// UseCache to true.
    /// </summary>
    private RootConfigurationManagerSettings _settings;

    [Obsolete]
    public FilesystemConfigurationManager(ILoggerFactory loggerFactory, IAuthenticationProviderFactory factory, RootConfiguration configuration, ISerializer<JsonSerializerSettings, JsonConverter> serializer)
      : this(loggerFactory, factory, serializer)
    {
    }

    public FilesystemConfigurationManager(ILoggerFactory loggerFactory, IAuthenticationProviderFactory factory, ISerializer<JsonSerializerSettings, JsonConverter> serializer)
    {
      this._loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof (loggerFactory));
      this._factory = factory;
      this._logger = loggerFactory.CreateLogger<FilesystemConfigurationManager>();
      // Configure runs once here, and every CreateSerializerSettings call starts from the settings
      // this configured serializer returns.
      this._serializer = serializer.Configure<FilesystemConfigurationStrategy>();
      this.SetConfigurationManagerSettings(new RootConfigurationManagerSettings()
      {
        UseCache = true
      });
    }

    public Task<RootConfiguration> ResolveRootConfiguration(string currentDirectory)
    {
      // With the default UseCache of true, the directory is still searched (and the search can
      // throw), but the first configuration loaded is returned again for any later directory.
      return this.ResolveRootConfiguration(currentDirectory, this._settings.UseCache);
    }

    public async Task<RootConfiguration> ReadRootConfiguration(
      string rootConfigurationPath)
    {
      // A relative path is resolved against the process's current directory, so PhysicalPath and
      // the derived user.json path are absolute.
      rootConfigurationPath = Path.GetFullPath(rootConfigurationPath);
      FileInfo rootConfigFileInfo = new FileInfo(rootConfigurationPath);
      // A missing root file gives null rather than an error, and GetRootConfiguration stores that
      // null as the current configuration.
      if (!rootConfigFileInfo.Exists)
        return null;
      using (FileStream file = rootConfigFileInfo.OpenRead())
      {
        // The root stream stays open while the optional user file is opened, so both are parsed in
        // the same call.
        FileInfo userConfigFileInfo = FilesystemConfigurationManager.GetUserConfigFileInfo(rootConfigurationPath);
        if (!userConfigFileInfo.Exists)
          return await this.ReadRootConfiguration(file, null, rootConfigurationPath);
        using (FileStream userFile = userConfigFileInfo.OpenRead())
          return await this.ReadRootConfiguration(file, userFile, rootConfigurationPath);
      }
    }

    public async Task<RootConfiguration> ReadRootConfiguration(
      Stream rootConfigurationStream,
      Stream userConfigurationStream = null,
      string filePath = null)
    {
      if (rootConfigurationStream == null)
        throw new ArgumentNullException(nameof (rootConfigurationStream));
      // filePath decides whether the path-bound converters are added. Passing null reads plain
      // JSON, and endpoints get no write-back callback.
      RootConfigurationFile rootConfigurationFile = await this.ReadConfiguration<RootConfigurationFile>(rootConfigurationStream, filePath);
      // The existing instance is reused and overwritten, so a second read mutates the object
      // returned by the first.
      if (this._configuration == null)
        this._configuration = new RootConfiguration();
      rootConfigurationFile.CopyTo(this._configuration);
      // User values are copied in after the root file's values, onto the same object.
      if (userConfigurationStream != null)
        (await this.ReadConfiguration<UserConfiguration>(userConfigurationStream, filePath)).CopyTo(this._configuration);
      // This is set even when filePath is null, and the path-based SaveRootConfiguration then
      // refuses to save.
      this._configuration.PhysicalPath = filePath;
      // Validation runs only after both files are copied in, so a failure leaves the shared
      // instance already overwritten.
      this._configuration.Validate();
      this._logger.LogDebug("Root config: " + this._configuration.PhysicalPath, new object[0]);
      return this._configuration;
    }

    public async Task<IDictionary<string, EnvironmentConfiguration>> ReadEndpointsConfiguration(
      string currentDirectory)
    {
      // Throws InvalidConfigurationException when no sitecore.json exists here or above. A project
      // without user.json yields an empty dictionary.
      string rootConfigurationFile = FilesystemConfigurationManager.FindRootConfigurationFile(currentDirectory);
      FileInfo userConfigFileInfo = FilesystemConfigurationManager.GetUserConfigFileInfo(rootConfigurationFile);
      if (!userConfigFileInfo.Exists)
        return new Dictionary<string, EnvironmentConfiguration>();
      FileStream userFile = userConfigFileInfo.OpenRead();
      try
      {
        // The root path is passed, so endpoints read here get a write-back callback bound to that
        // root file.
        return (await this.ReadConfiguration<UserConfiguration>(userFile, rootConfigurationFile)).Endpoints;
      }
      finally
      {
        if (userFile != null)
          userFile.Dispose();
      }
    }

    public async Task SaveRootConfiguration(
      RootConfiguration configurationToSave)
    {
      if (string.IsNullOrWhiteSpace(configurationToSave.PhysicalPath))
        throw new InvalidOperationException("Unable to save root configuration as its physical path was not set.");
      // Validated and written to memory first, so a failed validation or serialization leaves the
      // files as they were.
      MemoryStream rootContent = new MemoryStream();
      // With no environments, user.json is neither serialized nor rewritten, so any existing file
      // is left untouched.
      MemoryStream userContent = configurationToSave.Environments != null ? new MemoryStream() : null;
      await this.SaveRootConfiguration(configurationToSave, rootContent, userContent);
      // The root file is written before the user file. If the second write throws, the root file
      // has already been replaced.
      await FilesystemConfigurationManager.WriteFile(new FileInfo(configurationToSave.PhysicalPath), rootContent.ToArray());
      if (userContent != null)
        await FilesystemConfigurationManager.WriteFile(FilesystemConfigurationManager.GetUserConfigFileInfo(configurationToSave.PhysicalPath), userContent.ToArray());
    }

    private static async Task WriteFile(FileInfo file, byte[] content)
    {
      // Creates the .sitecore folder on the first save. FileMode.Create truncates an existing
      // file, so shorter content leaves no trailing bytes.
      if (file.Directory != null && !file.Directory.Exists)
        file.Directory.Create();
      using (FileStream stream = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
        await stream.WriteAsync(content, 0, content.Length);
    }

    public async Task SaveRootConfiguration(
      RootConfiguration configurationToSave,
      Stream outputStream,
      Stream userConfigOutputStream)
    {
      // Validation runs before any write to the streams.
      configurationToSave.Validate();
      // The path-bound converters report CanWrite false, so Json.NET serializes those types with
      // its default handling.
      JsonSerializerSettings serializerSettings = this.CreateSerializerSettings(configurationToSave.PhysicalPath);
      // ReadFrom splits one configuration: the root-file part is taken here and the user-file part
      // below.
      RootConfigurationFile rootConfigurationFile = RootConfigurationFile.ReadFrom(configurationToSave);
      await FilesystemConfigurationManager.SaveConfiguration<RootConfigurationFile>(outputStream, rootConfigurationFile, serializerSettings);
      if (userConfigOutputStream == null)
        return;
      UserConfiguration userConfiguration = UserConfiguration.ReadFrom(configurationToSave);
      await FilesystemConfigurationManager.SaveConfiguration<UserConfiguration>(userConfigOutputStream, userConfiguration, serializerSettings);
    }

    public async Task SaveEndpointConfiguration(
      IDictionary<string, EnvironmentConfiguration> endpoints,
      string currentDirectory)
    {
      // Each key is copied into its endpoint's Name, and every endpoint is validated before any
      // file is read, so one invalid entry aborts the whole save.
      foreach (KeyValuePair<string, EnvironmentConfiguration> endpoint in endpoints)
      {
        endpoint.Value.Name = endpoint.Key;
        endpoint.Value.Validate();
      }
      string rootConfigurationPath = FilesystemConfigurationManager.FindRootConfigurationFile(currentDirectory);
      FileInfo userFileInfo = FilesystemConfigurationManager.GetUserConfigFileInfo(rootConfigurationPath);
      UserConfiguration configurationToSave;
      // The existing user.json is read first so its other fields survive.
      if (userFileInfo.Exists)
      {
        using (FileStream userFile = userFileInfo.OpenRead())
          configurationToSave = await this.ReadConfiguration<UserConfiguration>(userFile, rootConfigurationPath);
      }
      else
        configurationToSave = new UserConfiguration();
      // The dictionary replaces the stored endpoints wholesale, and entries missing from it are
      // dropped from the file.
      configurationToSave.Endpoints = endpoints;
      JsonSerializerSettings serializerSettings = this.CreateSerializerSettings(rootConfigurationPath);
      // The user file is rewritten in full, not appended to, once the content is serialized.
      MemoryStream userContent = new MemoryStream();
      await FilesystemConfigurationManager.SaveConfiguration<UserConfiguration>(userContent, configurationToSave, serializerSettings);
      await FilesystemConfigurationManager.WriteFile(userFileInfo, userContent.ToArray());
    }

    public Task<RootConfiguration> ResolveRootConfiguration(
      string currentDirectory,
      RootConfigurationManagerSettings settings)
    {
      // These settings apply to this call only and are not stored in _settings.
      return this.ResolveRootConfiguration(currentDirectory, settings.UseCache);
    }

    private Task<RootConfiguration> ResolveRootConfiguration(
      string currentDirectory,
      bool useCache)
    {
      return this.GetRootConfiguration(FilesystemConfigurationManager.FindRootConfigurationFile(currentDirectory), useCache);
    }

    private static string FindRootConfigurationFile(string currentDirectory)
    {
      return FilesystemConfigurationManager.ResolveRootConfigurationFile("sitecore.json", new DirectoryInfo(currentDirectory))
        ?? throw new InvalidConfigurationException("Couldn't resolve a root configuration file (sitecore.json) in the current or any parent directory. Looks like the command may have been executed outside a Sitecore project?");
    }

    private async Task<RootConfiguration> GetRootConfiguration(
      string rootConfigurationPath,
      bool useCache)
    {
      // With caching, any earlier result is returned without reading rootConfigurationPath,
      // including one loaded from streams or from another directory. Without caching, the file is
      // reread into the same instance.
      if (useCache)
      {
        if (this._configuration == null)
          this._configuration = await this.ReadRootConfiguration(rootConfigurationPath);
      }
      else
        this._configuration = await this.ReadRootConfiguration(rootConfigurationPath);
      return this._configuration;
    }

    private static async Task SaveConfiguration<T>(
      Stream outputStream,
      T outputObject,
      JsonSerializerSettings serializerSettings)
    {
      // Disposing the writer also closes outputStream. MemoryStream.ToArray still works on a
      // closed stream, and SaveRootConfiguration relies on that.
      using (StreamWriter writer = new StreamWriter(outputStream))
      {
        await writer.WriteAsync(JsonConvert.SerializeObject(outputObject, serializerSettings));
        await writer.FlushAsync();
      }
    }

    private async Task<T> ReadConfiguration<T>(
      Stream configurationStream,
      string filePath)
    {
      JsonSerializerSettings serializerSettings = this.CreateSerializerSettings(filePath);
      using (StreamReader file = new StreamReader(configurationStream))
      {
        try
        {
          // A null result, for example from empty text or a literal null, is reported as an empty
          // file.
          T configuration = JsonConvert.DeserializeObject<T>(await file.ReadToEndAsync(), serializerSettings);
          if (configuration != null)
            return configuration;
          throw new InvalidConfigurationException("File " + FilesystemConfigurationManager.GetFileName(file) + " is empty");
        }
        catch (JsonException ex)
        {
          // A parse error keeps the JsonException as the inner exception and adds the file name.
          throw new InvalidConfigurationException(ex.Message + Environment.NewLine + " in " + FilesystemConfigurationManager.GetFileName(file), ex);
        }
      }
    }

    private static string GetFileName(StreamReader file)
    {
      // Only a FileStream has a name. For a MemoryStream the message ends with an empty name.
      return !(file.BaseStream is FileStream baseStream) ? string.Empty : baseStream.Name;
    }

    private async Task SaveEndpointConfiguration(
      EnvironmentConfiguration endpoint,
      string rootConfigurationPath)
    {
      // Runs synchronously from the endpoint token callback. Rereading copies into the shared
      // _configuration and builds fresh endpoints whose callbacks also lead back here.
      RootConfiguration filesystemConfiguration = await this.ReadRootConfiguration(rootConfigurationPath);
      if (filesystemConfiguration == null)
        throw new InvalidOperationException("Unable to update configuration!");
      // The changed endpoint replaces the entry with the same name, and then both files are
      // rewritten through the path-based save.
      filesystemConfiguration.Environments[endpoint.Name] = endpoint;
      await this.SaveRootConfiguration(filesystemConfiguration);
      this._logger.LogTrace("Configuration was saved due to changed token values.", new object[0]);
    }

    private JsonSerializerSettings CreateSerializerSettings(
      string rootConfigurationPath)
    {
      // The capacity of 2 matches the two converters added when a path is known.
      List<JsonConverter> converters = new List<JsonConverter>(2);
      JsonSerializerSettings settings = this._serializer.GetSettings();
      // Without a path no converters are added, so endpoints get no callback and deprecated
      // settings names are not handled.
      if (rootConfigurationPath != null)
      {
        converters.Add(new FilesystemConfigurationManager.EndpointConfigurationConverter(this._factory, changed =>
        {
          // Wait blocks the deserializing caller until the async reread and save finish, because
          // the callback is a plain Action.
          this.SaveEndpointConfiguration(changed, rootConfigurationPath).Wait();
          return;
        }));
        converters.Add(new FilesystemConfigurationManager.RootConfigurationFileConverter(this._loggerFactory));
      }
      // The converters are appended to whatever the serializer's settings already hold.
      FilesystemConfigurationManager.AddRange(settings, converters);
      return settings;
    }

    private static void AddRange(
      JsonSerializerSettings settings,
      List<JsonConverter> converters)
    {
      foreach (JsonConverter converter in converters)
        settings.Converters.Add(converter);
    }

    private static FileInfo GetUserConfigFileInfo(string rootConfigurationPath)
    {
      return new FileInfo(Path.Combine(Path.GetDirectoryName(rootConfigurationPath), ".sitecore", "user.json"));
    }

    private static string ResolveRootConfigurationFile(
      string rootConfigurationFileName,
      DirectoryInfo currentPath)
    {
      // A directory that does not exist ends the search with null, even if its parents exist.
      if (!currentPath.Exists)
        return null;
      string candidatePath = Path.Combine(currentPath.FullName, rootConfigurationFileName);
      if (System.IO.File.Exists(candidatePath))
        return candidatePath;
      DirectoryInfo parent = currentPath.Parent;
      // For example, starting at /a/b/c with sitecore.json only in /a, the search checks /a/b/c
      // and /a/b, then returns /a/sitecore.json. Passing the root directory without a match gives
      // null.
      return parent == null ? null : FilesystemConfigurationManager.ResolveRootConfigurationFile(rootConfigurationFileName, parent);
    }

    public IRootConfigurationManager SetConfigurationManagerSettings(
      RootConfigurationManagerSettings settings)
    {
      // Returns this for chaining. These settings affect only the single-argument resolve.
      this._settings = settings;
      return this;
    }

    /// <summary>
    /// Used only for reading. Each endpoint object receives the provider factory and the
    /// token-changed callback before its JSON fields are filled.
    /// </summary>
    private class EndpointConfigurationConverter : JsonConverter<EnvironmentConfiguration>
    {
      private readonly IAuthenticationProviderFactory _factory;
      private readonly Action<EnvironmentConfiguration> _tokenChangedFunc;

      public EndpointConfigurationConverter(
        IAuthenticationProviderFactory factory,
        Action<EnvironmentConfiguration> tokenChangedFunc)
      {
        this._tokenChangedFunc = tokenChangedFunc;
        this._factory = factory;
      }

      public override bool CanWrite => false;

      public override void WriteJson(
        JsonWriter writer,
        EnvironmentConfiguration value,
        JsonSerializer serializer)
      {
      }

      public override EnvironmentConfiguration ReadJson(
        JsonReader reader,
        Type objectType,
        EnvironmentConfiguration existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
      {
        // An instance that is already supplied is returned as it is, without reading its JSON.
        if (hasExistingValue)
          return existingValue;
        EnvironmentConfiguration target = new EnvironmentConfiguration(this._factory, this._tokenChangedFunc);
        serializer.Populate(reader, target);
        return target;
      }
    }

    /// <summary>
    /// A read-only converter that loads the whole root object as a JObject, so the settings section
    /// can be adjusted before it is bound.
    /// </summary>
    private class RootConfigurationFileConverter : JsonConverter<RootConfigurationFile>
    {
      private readonly ILogger<FilesystemConfigurationManager.RootConfigurationFileConverter> _logger;

      /// <summary>
      /// Each key is a deprecated property name inside the settings object, and its value is the
      /// replacement name.
      /// </summary>
      private readonly Dictionary<string, string> _settingsFieldsMap = new Dictionary<string, string>()
      {
        {
          "versionComparingEnabled",
          "versionComparisonEnabled"
        }
      };

      public RootConfigurationFileConverter(ILoggerFactory loggerFactory)
      {
        this._logger = loggerFactory.CreateLogger<FilesystemConfigurationManager.RootConfigurationFileConverter>();
      }

      public override bool CanWrite => false;

      public override void WriteJson(
        JsonWriter writer,
        RootConfigurationFile value,
        JsonSerializer serializer)
      {
      }

      public override RootConfigurationFile ReadJson(
        JsonReader reader,
        Type objectType,
        RootConfigurationFile existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
      {
        if (hasExistingValue)
          return existingValue;
        JObject jobject = JObject.Load(reader);
        RootConfigurationFile target = new RootConfigurationFile();
        serializer.Populate(jobject.CreateReader(), target);
        // The Settings value filled by Populate is replaced by ResolveSettings's result, which is
        // null when the file has no settings section.
        target.Settings = this.ResolveSettings(jobject, serializer);
        return target;
      }

      private Models.Settings ResolveSettings(
        JObject rootConfigurationJObject,
        JsonSerializer serializer)
      {
        JObject jobject = rootConfigurationJObject["settings"]?.ToObject<JObject>();
        if (jobject == null)
          return null;
        foreach (KeyValuePair<string, string> settingsFields in this._settingsFieldsMap)
        {
          string deprecatedName = settingsFields.Key;
          string replacementName = settingsFields.Value;
          // The deprecated name is removed only when both names are present. For example,
          // {"versionComparingEnabled":true,"versionComparisonEnabled":false} keeps only the
          // replacement, so false is bound. A deprecated name that appears alone is left in place.
          if (jobject.ContainsKey(deprecatedName) && jobject.ContainsKey(replacementName))
          {
            this._logger.LogWarning(string.Format("The property \"{0}\" in sitecore.json file was deprecated. Please, use \"{1}\" instead.", deprecatedName, replacementName), new object[0]);
            jobject.Remove(deprecatedName);
          }
        }
        return serializer.Deserialize<Models.Settings>(jobject.CreateReader());
      }
    }
  }
}
