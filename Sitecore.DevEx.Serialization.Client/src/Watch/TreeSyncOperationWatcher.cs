/*
 * Keeps a tree sync operation running in step with server item changes, with an optional guard on
 * the serialized files. StartWatching creates one FileSystemWatcher per filesystem subtree unless
 * file changes are allowed. It then subscribes OnChanges to the SitecoreWatcher, waits until the
 * shared CancellationTokenSource is cancelled, and disposes the file watchers. OnChanges handles
 * one batch at a time under the semaphore. It raises _writing around each run so the file
 * watchers' callbacks, which run on other threads, treat those writes as the watch's own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Watch
{
  /// <summary>
  /// Runs an operation again each time the server reports a change inside its subtrees, so the
  /// destination keeps up. Unless file changes are allowed, a change to the serialized files made by
  /// anything else stops the watch.
  /// </summary>
  public class TreeSyncOperationWatcher
  {
    private readonly string _name;
    private readonly TreeSyncOperation _operation;
    private readonly SitecoreWatcher _watcher;
    private readonly ISerializationFormatter _formatter;
    private readonly ILogger _logger;
    /// <summary>
    /// One slot: a batch that arrives during a run waits for that run to finish, so runs of the
    /// operation never overlap.
    /// </summary>
    private readonly SemaphoreSlim _running = new SemaphoreSlim(1, 1);
    /// <summary>
    /// True from the start of a run until 500 ms after it ends; it is read by the FileSystemWatcher
    /// callbacks on other threads, hence volatile.
    /// </summary>
    private volatile bool _writing;

    public TreeSyncOperationWatcher(string name, TreeSyncOperation operation, SitecoreWatcher watcher, ILoggerFactory loggerFactory, ISerializationFormatter formatter)
    {
      _name = name;
      _operation = operation ?? throw new ArgumentNullException(nameof(operation));
      _watcher = watcher ?? throw new ArgumentNullException(nameof(watcher));
      _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
      _logger = loggerFactory.CreateLogger<TreeSyncOperationWatcher>();
    }

    public async Task StartWatching(bool allowFileChanges, CancellationTokenSource cancellationTokenSource)
    {
      var fileWatchers = new List<FileSystemWatcher>();
      if (!allowFileChanges)
      {
        foreach (var subtree in _operation.Subtrees.OfType<FilesystemTreeSpec>())
        {
          // The folder is created if it is missing, since FileSystemWatcher needs an existing
          // path; only files with the formatter's extension, in any subfolder, raise events.
          var fileWatcher = new FileSystemWatcher(Directory.CreateDirectory(subtree.PhysicalPath).FullName, "*" + _formatter.Extension) { IncludeSubdirectories = true };
          FileSystemEventHandler onChange = (sender, e) =>
          {
            if (!_writing)
            {
              _logger.LogError($"[{_name}] {e.FullPath} was changed outside the watch; the watch stops. Use --allow-file-changes to keep watching.");
              // Cancelling ends the wait in StartWatching and also cancels any run in progress,
              // because OnChanges gets the same token.
              cancellationTokenSource.Cancel();
            }
          };
          fileWatcher.Changed += onChange;
          fileWatcher.Created += onChange;
          fileWatcher.Deleted += onChange;
          fileWatcher.EnableRaisingEvents = true;
          fileWatchers.Add(fileWatcher);
        }
      }

      _watcher.Subscribe(changes => OnChanges(changes, cancellationTokenSource.Token));
      try
      {
        // Blocks until cancellation, and the cancellation is swallowed, so StartWatching returns
        // normally once the watch stops.
        await Task.Delay(Timeout.Infinite, cancellationTokenSource.Token).ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
      }
      finally
      {
        fileWatchers.ForEach(w => w.Dispose());
      }
    }

    private async Task OnChanges(IReadOnlyList<SitecoreWatcher.ItemChange> changes, CancellationToken cancellationToken)
    {
      // A batch matters if any change shares a database with some subtree and TreeSpec.Depth gives
      // a value for the change's path under that subtree's path. A subtree that is not a
      // FilesystemTreeSpec, or has no Database, counts as "master", and case is ignored. For
      // example, a change in "web" against such a subtree is skipped.
      bool concernsUs = changes.Any(change => _operation.Subtrees.Any(subtree =>
        string.Equals((subtree as FilesystemTreeSpec)?.Database ?? "master", change.Database, StringComparison.OrdinalIgnoreCase)
        && TreeSpec.Depth(subtree.Path, ItemPath.FromPathString(change.Path)) != null));
      if (!concernsUs)
      {
        return;
      }

      // If cancelled while waiting, this throws before the try, so the finally never releases a
      // slot that was never taken.
      await _running.WaitAsync(cancellationToken).ConfigureAwait(false);
      _writing = true;
      try
      {
        await _operation.Initialize(cancellationToken).ConfigureAwait(false);
        var commands = (await _operation.DiscoverCommands(false, cancellationToken).ConfigureAwait(false)).SelectMany(result => result.Commands).ToList();
        PrintDiscoveredCommands(commands);
        await _operation.ExecuteCommands(new Queue<IItemCommand>(commands), cancellationToken).ConfigureAwait(false);
        // File events arrive a moment after the writes; they are still the watch's own.
        await Task.Delay(500, cancellationToken).ConfigureAwait(false);
      }
      catch (Exception ex) when (!(ex is OperationCanceledException))
      {
        // A failed run is logged and the watch keeps going; cancellation is not caught and passes
        // on to the caller.
        _logger.LogError($"[{_name}] {ex.Message}");
      }
      finally
      {
        _writing = false;
        _running.Release();
      }
    }

    /// <summary>
    /// Virtual so that a subclass can report the discovered commands differently.
    /// </summary>
    protected virtual void PrintDiscoveredCommands(IEnumerable<IItemCommand> commands)
    {
      foreach (var command in commands)
      {
        // Logs the message of each command's first detail; a command whose ToDetails is empty
        // makes First throw.
        _logger.LogInformation(command.ToDetails().First().message);
      }
    }
  }
}
