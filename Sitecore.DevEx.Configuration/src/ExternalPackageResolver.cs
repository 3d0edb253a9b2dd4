/*
 * Installs external packages from NuGet and npm into project-local folders. Each NuGet spec is
 * first checked against existing cache folders named Name.Version. Cache misses are resolved and
 * downloaded one after another, each extraction runs on the thread pool, and all results are
 * awaited together. Specs that cannot be resolved are logged as warnings and returned unextracted,
 * so they do not abort the batch. All npm specs go to a single npm child process whose output is
 * captured through event handlers, and the method returns each spec's expected node_modules
 * folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NuGet.Protocol.Core.Types;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.NugetApiClient;

namespace Sitecore.DevEx.Configuration
{
  public class ExternalPackageResolver : IExternalPackageResolver
  {
    private readonly IPackageExtractor _packageExtractor;
    private readonly ILogger _logger;
    private readonly INugetResolver _nugetResolver;

    public ExternalPackageResolver(ILoggerFactory loggerFactory, IPackageExtractor packageExtractor, INugetResolver nugetResolver)
    {
      this._logger = loggerFactory.CreateLogger<ExternalPackageResolver>();
      this._packageExtractor = packageExtractor;
      _nugetResolver = nugetResolver;
    }

    public async ValueTask<IEnumerable<PackageInfo>> InstallNuGetPackages(IReadOnlyList<string> nuGetPackageSpecs, string nuGetPackageDirectory)
    {
      // Holds one task per spec in input order, so Task.WhenAll returns results in the same order
      // as nuGetPackageSpecs.
      var installations = new List<Task<PackageInfo>>();

      // A fresh project has no package cache yet. Folder names are compared case-insensitively to
      // match how they are created.
      Directory.CreateDirectory(nuGetPackageDirectory);
      var existingPackages = new HashSet<string>(
        Directory.GetDirectories(nuGetPackageDirectory).Select(Path.GetFileName),
        StringComparer.OrdinalIgnoreCase
      );

      _logger.LogTrace($">> Begin installing NuGet packages: {string.Join(", ", nuGetPackageSpecs)}");

      foreach (var nugetPackageSpec in nuGetPackageSpecs)
      {
        var packageInfo = new PackageInfo(nugetPackageSpec);
        var cachedPackage = FindPackageInCache(packageInfo, existingPackages, nuGetPackageDirectory);

        if (cachedPackage != null)
        {
          _logger.LogTrace($">> Skipping NuGet package {cachedPackage.PackageSpec} because it is already installed.");
          installations.Add(Task.FromResult(cachedPackage));
          continue;
        }

        SourcePackageDependencyInfo resolvedPackageInfo = null;
        string packageNotFoundExceptionMessage = null;
        try
        {
          resolvedPackageInfo = await _nugetResolver.ResolvePackageAsync(packageInfo);
        }
        catch (InvalidConfigurationException exception)
        {
          packageNotFoundExceptionMessage = exception.Message;
        }

        // A null result and an InvalidConfigurationException both end here; the spec's own
        // PackageInfo is added as it is, so one missing package does not fail the others.
        if (resolvedPackageInfo == null)
        {
          _logger.LogWarning(packageNotFoundExceptionMessage);
          _logger.LogInformation(string.Empty);
          installations.Add(Task.FromResult(packageInfo));
          continue;
        }

        var downloadedPackage = await _nugetResolver.DownloadPackageAsync(resolvedPackageInfo, nuGetPackageDirectory);
        // Extraction runs on the thread pool, so it overlaps with resolving and downloading the
        // following specs in this loop.
        installations.Add(Task.Run(() => _packageExtractor.ExtractPackage(downloadedPackage, resolvedPackageInfo, nuGetPackageDirectory)));
      }

      return await Task.WhenAll(installations);
    }

    public async ValueTask<IEnumerable<string>> InstallNpmPackages(IReadOnlyList<string> npmPackageSpecs, string npmPackageDirectory)
    {
      _logger.LogTrace($">> Begin installing npm packages: {string.Join(", ", npmPackageSpecs)}");
      string prog;
      string args;
      // Each spec is rewritten if local, quoted and joined with spaces; for example ./my-pkg
      // becomes ../../../my-pkg, because npm runs with npmPackageDirectory as its working
      // directory.
      var argString = string.Join(" ", npmPackageSpecs.Select(spec =>
      {
        // If the path refers to a local file system path, we need to fix up to take into account the project relative path
        var resolvedSpec = spec.StartsWith(".", StringComparison.Ordinal)
          ? Path.Combine("..", "..", "..", spec)
          : spec;
        return QuoteArgument(resolvedSpec);
      }));
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        prog = "cmd";
        // --no-save leaves package.json untouched, and --ignore-scripts stops package lifecycle
        // scripts from running during the install.
        args = "/c npm i " + argString + " --no-save --only=prod --no-optional --ignore-scripts";
      }
      else
      {
        prog = "npm";
        args = "i " + argString + " --no-save --only=prod --no-optional --ignore-scripts";
      }
      var (exitCode, output) = await RunCommand(prog, args, npmPackageDirectory);
      if (exitCode != 0)
        throw new InvalidConfigurationException($"Unable to install npm packages. Ensure package names and versions are valid and that npm is installed. Output:{Environment.NewLine}{string.Join(Environment.NewLine, output)}");

      //collect paths

      return npmPackageSpecs.Select(package => Path.Combine(npmPackageDirectory, "node_modules", GetPackageFolder(package)));
    }

    private static string QuoteArgument(string argument)
    {
      // Each spec becomes one double-quoted argument; a quote, CR or LF could end that argument
      // early, and cmd would expand %, so these characters are rejected.
      if (argument.IndexOfAny(new[] { '"', '%', '\r', '\n' }) >= 0)
        throw new InvalidConfigurationException($"Invalid npm package reference '{argument}'.");

      return "\"" + argument + "\"";
    }

    private static async Task<(int ExitCode, IEnumerable<string> Output)> RunCommand(string fileName, string args, string workingDirectory)
    {
      var process = new Process
      {
        StartInfo = { FileName = fileName, Arguments = args, UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDirectory },
        EnableRaisingEvents = true,
      };

      try
      {
        // The inner overload throws synchronously when Start fails, and this catch wraps that as
        // well; the finally disposes the process only after the awaited task completes.
        return await RunCommand(process).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        throw new InvalidConfigurationException($"Error occurred invoking '{fileName} {args}'. Ensure '{fileName}' is a command on your PATH if you want to use package references.", ex);
      }
      finally { process?.Dispose(); }
    }

    // Wrapping the Process in an async/await pattern so we can use the Task Parallel Library to manage our executions
    private static Task<(int, IEnumerable<string>)> RunCommand(Process process)
    {
      // Completed from the Exited event, which is raised only because the caller sets
      // EnableRaisingEvents.
      var tcs = new TaskCompletionSource<(int, IEnumerable<string>)>();

      // The output and error handlers may run on different threads, so both write to one
      // thread-safe queue, interleaved in arrival order.
      var outputBuffer = new ConcurrentQueue<string>();

      process.Exited += (state, args) =>
      {
        tcs.SetResult((process.ExitCode, outputBuffer));
      };

      process.OutputDataReceived += (state, args) =>
      {
        outputBuffer.Enqueue(args.Data);
      };

      process.ErrorDataReceived += (state, args) =>
      {
        outputBuffer.Enqueue("ERR: " + args.Data);
      };

      if (!process.Start())
      {
        throw new InvalidOperationException("Could not start process: " + process);
      }

      // Asynchronous line reading can begin only after Start; without these calls the data
      // handlers receive nothing.
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();

      return tcs.Task;
    }

    private static PackageInfo FindPackageInCache(PackageInfo packageInfo, ICollection<string> existingPackages, string cacheDirectory)
    {
      // Folder names follow Name.Version; for example Name Foo with Version 1.2.0 is looked up as
      // Foo.1.2.0.
      if (!existingPackages.Contains(packageInfo.Name + '.' + packageInfo.Version))
      {
        return null;
      }

      // The PackageInfo passed in is modified and returned as the same instance.
      packageInfo.IsExtracted = true;
      packageInfo.Path = Path.Combine(cacheDirectory, packageInfo.Name + '.' + packageInfo.Version);

      return packageInfo;
    }

    internal static string GetPackageFolder(string packageSpec)
    {
      var versionSplitterIdx = packageSpec.IndexOf('@', 1);

      var path = packageSpec;

      if (versionSplitterIdx >= 0)
        path = packageSpec.Substring(0, versionSplitterIdx);

      // For local specs only the last path segment is kept, so ./libs/my-pkg gives my-pkg.
      if (packageSpec.StartsWith(".", StringComparison.Ordinal))
        path = Path.GetFileName(path);

      return path;
    }
  }
}
