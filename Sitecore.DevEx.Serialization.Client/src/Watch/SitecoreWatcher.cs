/*
 * Watches a Sitecore server by repeatedly querying a GraphQL change feed with the cursor from the
 * previous answer. Subscribe adds a callback, and the first call starts a single background
 * polling task. Each non-empty batch after the first query goes to a snapshot of all subscribers.
 * Subscribe and the loop share the subscriber list under a lock, and cancelling the injected token
 * source stops polling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Datasources.Sc;

namespace Sitecore.DevEx.Serialization.Client.Watch
{
  /// <summary>
  /// Polls the server's change feed and hands each batch of changed items to the subscribers.
  /// Polling starts with the first subscriber and ends when the token source is cancelled.
  /// </summary>
  public class SitecoreWatcher
  {
    private const string ChangesQuery = "query($since: Int!) { itemChanges(since: $since) { cursor changes { database id path } } }";
    private readonly int _pollMilliseconds;
    private readonly ISitecoreApiClient _apiClient;
    private readonly ILogger<SitecoreWatcher> _logger;
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly List<Func<IReadOnlyList<ItemChange>, Task>> _subscribers = new List<Func<IReadOnlyList<ItemChange>, Task>>();
    private Task _polling;

    public SitecoreWatcher(int pollMilliseconds, ISitecoreApiClient apiClient, ILogger<SitecoreWatcher> logger, CancellationTokenSource cancellationTokenSource)
    {
      _pollMilliseconds = pollMilliseconds;
      _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _cancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException(nameof(cancellationTokenSource));
    }

    public void Subscribe(Func<IReadOnlyList<ItemChange>, Task> onChanges)
    {
      lock (_subscribers)
      {
        _subscribers.Add(onChanges);
        // The null check inside the lock means only the first subscriber starts polling, even when
        // calls arrive concurrently.
        _polling ??= Task.Run(Poll);
      }
    }

    private async Task Poll()
    {
      var token = _cancellationTokenSource.Token;
      // Minus one marks the first query. Its changes are never passed on; it only sets the
      // starting cursor.
      int cursor = -1;
      while (!token.IsCancellationRequested)
      {
        try
        {
          var feed = await _apiClient.RunQuery<ChangeFeed>(ScTreeDataStore.ServicePath, new GraphQLRequest { Query = ChangesQuery, Variables = new { since = cursor } }, "itemChanges", token).ConfigureAwait(false);
          if (cursor >= 0 && feed.Changes.Count > 0)
          {
            _logger.LogDebug($"{feed.Changes.Count} item change(s) on the server.");
            Func<IReadOnlyList<ItemChange>, Task>[] subscribers;
            lock (_subscribers)
            {
              subscribers = _subscribers.ToArray();
            }

            // Subscribers run concurrently, and the loop waits for all of them. If any of them
            // throws, the catch below skips the cursor update, so the same batch is fetched and
            // delivered again.
            await Task.WhenAll(Array.ConvertAll(subscribers, subscriber => subscriber(feed.Changes))).ConfigureAwait(false);
          }

          cursor = feed.Cursor;
          await Task.Delay(_pollMilliseconds, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
          // Cancellation during the query or the delay ends the loop without an error.
          return;
        }
        catch (Exception ex)
        {
          _logger.LogError($"Watching the server failed: {ex.Message} Retrying.");
          // ContinueWith swallows this delay's cancellation, so the loop then exits through its
          // condition rather than throwing.
          await Task.Delay(_pollMilliseconds, token).ContinueWith(_ => { }).ConfigureAwait(false);
        }
      }
    }

    public class ItemChange
    {
      public string Database { get; set; }

      public Guid Id { get; set; }

      public string Path { get; set; }
    }

    private class ChangeFeed
    {
      public int Cursor { get; set; }

      public List<ItemChange> Changes { get; set; } = new List<ItemChange>();
    }
  }
}
