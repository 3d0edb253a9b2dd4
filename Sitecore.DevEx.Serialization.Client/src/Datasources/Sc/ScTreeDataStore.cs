/*
 * Reads and changes a server's items over the GraphQL management endpoint. Initialize fetches each
 * subtree's whole tree in one query and keeps it in memory, where GetItems finds it by subtree.
 * WriteItem and RemoveItem each send one mutation through Run, which logs the server's messages
 * and throws SitecoreCommandExecutionException when the result is missing or unsuccessful. The
 * database comes from the subtree when it names one, else from the constructor's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Sc.Execution;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Sc
{
  /// <summary>
  /// The items of a server's database, through the management GraphQL endpoint: each subtree is
  /// read whole by path and scope, and each change is one mutation.
  /// </summary>
  public class ScTreeDataStore : ITreeDataStore
  {
    public const string ServicePath = "/sitecore/api/management";
    /// <summary>
    /// One field selection serves shared, unversioned and versioned fields, so all three parse into
    /// the same shape.
    /// </summary>
    private const string FieldSelection = "fieldId nameHint value blobId";
    private const string TreeQuery = "query($database: String!, $path: String!, $scope: String!) { itemTree(database: $database, path: $path, scope: $scope) { id parentId path name templateId sharedFields { " + FieldSelection + " } languages { language fields { " + FieldSelection + " } } versions { language versionNumber fields { " + FieldSelection + " } } } }";
    private const string ResultSelection = "{ success name messages { logLevel eventID { id name } message } }";
    private const string SaveMutation = "mutation($database: String!, $item: ItemInput!) { saveItem(database: $database, item: $item) " + ResultSelection + " }";
    private const string RecycleMutation = "mutation($database: String!, $id: String!) { recycleItem(database: $database, id: $id) " + ResultSelection + " }";

    private readonly ISitecoreApiClient _apiClient;
    private readonly string _defaultDatabase;
    private readonly ILogger _logger;
    private readonly Dictionary<TreeSpec, List<IItemData>> _items = new Dictionary<TreeSpec, List<IItemData>>();

    public ScTreeDataStore(ISitecoreApiClient apiClient, string defaultDatabase, ILoggerFactory loggerFactory)
    {
      _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
      _defaultDatabase = defaultDatabase;
      _logger = loggerFactory.CreateLogger<ScTreeDataStore>();
    }

    private string Database(TreeSpec subtree) => (subtree as FilesystemTreeSpec)?.Database ?? _defaultDatabase;

    public async Task<long> Initialize(IReadOnlyList<TreeSpec> subtrees, CancellationToken cancellationToken)
    {
      long count = 0;
      foreach (var subtree in subtrees)
      {
        // A subtree whose scope is Ignored is still read with SingleItem, so its root item is
        // fetched; every other scope is sent as it is.
        var items = await ReadTree(Database(subtree), subtree.Path, subtree.Scope == TreeScope.Ignored ? TreeScope.SingleItem : subtree.Scope, cancellationToken).ConfigureAwait(false);
        // This is the same lock that GetItems takes, so a lookup never sees the dictionary
        // mid-update.
        lock (_items)
        {
          // If a subtree is initialized twice, only the latest result is kept, but count adds
          // both.
          _items[subtree] = items;
        }

        count += items.Count;
      }

      return count;
    }

    private async Task<List<IItemData>> ReadTree(string database, ItemPath path, TreeScope scope, CancellationToken cancellationToken)
    {
      var request = new GraphQLRequest { Query = TreeQuery, Variables = new { database, path = path.ToPathString(), scope = scope.ToString() } };
      // A null answer counts as an empty tree. Each item is copied into ItemData carrying the
      // database it was read from, because ScItem reports none.
      var items = await _apiClient.RunQuery<List<ScItem>>(ServicePath, request, "itemTree", cancellationToken).ConfigureAwait(false) ?? new List<ScItem>();
      return items.Select(item => (IItemData)item.ToItemData(database)).ToList();
    }

    public IReadOnlyList<IItemData> GetItems(TreeSpec subtree)
    {
      lock (_items)
      {
        // A subtree that was never initialized gets an empty list rather than an error.
        return _items.TryGetValue(subtree, out var items) ? items : new List<IItemData>();
      }
    }

    public async Task WriteItem(IItemData item, IItemData existing, TreeSpec subtree, CancellationToken cancellationToken)
    {
      // GUIDs are sent in hyphenated D form. A missing blob id is sent as null, and a null field
      // list as an empty one.
      object Fields(IEnumerable<IItemFieldValue> fields) => (fields ?? Enumerable.Empty<IItemFieldValue>())
        .Select(f => new { fieldId = f.FieldId.ToString("D"), nameHint = f.NameHint, value = f.Value, blobId = f.BlobId?.ToString("D") }).ToList();

      // existing is not used: the input always carries the whole item, and its name comes from
      // ItemData.NameOf.
      var input = new
      {
        id = item.Id.ToString("D"),
        parentId = item.ParentId.ToString("D"),
        name = ItemData.NameOf(item),
        templateId = item.TemplateId.ToString("D"),
        sharedFields = Fields(item.SharedFields),
        languages = (item.UnversionedFields ?? Enumerable.Empty<IItemLanguage>()).Select(l => new { language = l.Language, fields = Fields(l.Fields) }).ToList(),
        versions = (item.Versions ?? Enumerable.Empty<IItemVersion>()).Select(v => new { language = v.Language, versionNumber = v.VersionNumber, fields = Fields(v.Fields) }).ToList()
      };
      await Run(SaveMutation, new { database = Database(subtree), item = input }, "saveItem", cancellationToken).ConfigureAwait(false);
    }

    public Task RemoveItem(IItemData item, TreeSpec subtree, CancellationToken cancellationToken)
    {
      // recycleItem receives only the database and the item's id.
      return Run(RecycleMutation, new { database = Database(subtree), id = item.Id.ToString("D") }, "recycleItem", cancellationToken);
    }

    private async Task Run(string mutation, object variables, string field, CancellationToken cancellationToken)
    {
      var result = await _apiClient.RunQuery<OperationResult>(ServicePath, new GraphQLRequest { Query = mutation, Variables = variables }, field, cancellationToken).ConfigureAwait(false);
      // Messages are logged before success is checked, so warnings show even on success and errors
      // show before the exception.
      foreach (var message in result?.Messages ?? Enumerable.Empty<OperationResult.Msg>())
      {
        _logger.Log(message.LogLevel, message.EventID, message.Message);
      }

      if (result == null || !result.Success)
      {
        // With no result at all, the exception gets an empty failed result named after the GraphQL
        // field, such as saveItem.
        throw new SitecoreCommandExecutionException(result ?? new OperationResult { Name = field });
      }
    }

    /// <summary>
    /// Shows the endpoint's host, or Server when there is none.
    /// </summary>
    public override string ToString() => _apiClient.Endpoint?.Host?.ToString() ?? "Server";

    /// <summary>
    /// The shape the itemTree result deserializes into. As an IItemData it reports no database;
    /// ToItemData fills one in.
    /// </summary>
    private class ScItem : IItemData
    {
      public Guid Id { get; set; }
      public Guid ParentId { get; set; }
      public ItemPath Path { get; set; }
      public Guid TemplateId { get; set; }
      public List<IItemFieldValue> SharedFields { get; set; }
      public List<IItemLanguage> Languages { get; set; }
      public List<IItemVersion> Versions { get; set; }

      string IItemData.Db => null;
      IEnumerable<IItemFieldValue> IItemData.SharedFields => SharedFields;
      IEnumerable<IItemLanguage> IItemData.UnversionedFields => Languages;
      IEnumerable<IItemVersion> IItemData.Versions => Versions;

      public ItemData ToItemData(string database)
      {
        var item = ItemData.CopyOf<ItemData>(this);
        item.Db = database;
        return item;
      }
    }
  }
}
