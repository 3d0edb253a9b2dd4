/*
 * Gives each test its own project folder under temp, plus a service provider with the
 * configuration schemas and a filesystem-backed root configuration manager. The sitecore.json and
 * .sitecore/user.json paths are derived from Root, and Write places files under it. Dispose
 * releases the provider first and then deletes the folder.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Configuration.Tests
{
  /// <summary>
  /// A project folder of its own under the temp folder, with the configuration services wired as
  /// the command line wires them.
  /// </summary>
  internal sealed class TestProject : IDisposable
  {
    public TestProject()
    {
      Root = Path.Combine(Path.GetTempPath(), "devex-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Root);
      Services = new ServiceCollection()
        .AddLogging()
        .AddDevExConfigurationSchemas()
        .AddSingleton<IRootConfigurationManager, FilesystemConfigurationManager>()
        .BuildServiceProvider();
    }

    public string Root { get; }

    public ServiceProvider Services { get; }

    public string SitecoreJson => Path.Combine(Root, "sitecore.json");

    public string UserJson => Path.Combine(Root, ".sitecore", "user.json");

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>
    /// Creates any missing parent folders first, so a nested path such as .sitecore/user.json is
    /// written in one call. Returns the full path.
    /// </summary>
    public string Write(string relativePath, string content)
    {
      string path = Path.Combine(Root, relativePath);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, content);
      return path;
    }

    public void Dispose()
    {
      Services.Dispose();
      // The delete is recursive, so everything a test wrote under Root is removed.
      Directory.Delete(Root, recursive: true);
    }
  }
}
