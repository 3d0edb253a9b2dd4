// Stand-in for the content management server (identity server, management GraphQL endpoint and telemetry endpoint) used to run the command-line program here.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace ManagementServer;

/// <summary>
/// The stand-in's in-memory data, which the GraphQL schema reads and changes. Seeded from settings
/// at start; nothing is persisted. Later data (users, indexing) belongs here too. Lock on
/// <see cref="Sync"/> when reading and changing more than one value.
/// </summary>
public sealed class State
{
    public State(ServerSettings settings)
    {
        System = new SystemInfo
        {
            SitecoreInfo = settings.System.SitecoreInfo,
            ManagementServices = new ModuleInfo
            {
                Name = settings.System.ManagementServices.Name,
                Version = settings.System.ManagementServices.Version,
            },
        };
        SupportedScopes = new HashSet<string>(settings.System.SupportedScopes, StringComparer.Ordinal);
        _databases = settings.Content.Databases.Select(name => new ContentDatabase(name)).ToList();
        foreach (var database in _databases)
        {
            foreach (var root in settings.Content.RootItems)
            {
                var slash = root.Path.LastIndexOf('/');
                var parentId = slash <= 0 ? EmptyId
                    : database.Find(root.Path[..slash])?.Id ?? throw new InvalidOperationException($"RootItems: {root.Path} comes before its parent.");
                database.Items[root.Id] = new ItemData
                {
                    Id = root.Id.ToString("D"), ParentId = parentId, Name = root.Path[(slash + 1)..], TemplateId = root.TemplateId.ToString("D"),
                    SharedFields = new(), Languages = new(), Versions = new(),
                };
            }
        }

        _indexes = settings.Content.Indexes.Select(i => new IndexData { Name = i.Name, Database = Database(i.Database).Name, State = "NotBuilt" }).ToList();
        _sourceDatabase = settings.Content.SourceDatabase;
        _targets = settings.Content.PublishingTargets;
        foreach (var role in settings.Roles)
        {
            _roles[role.RoleName] = new RoleData { RoleName = role.RoleName, MemberOfRoles = role.MemberOfRoles.ToList() };
        }
    }

    private static readonly string EmptyId = Guid.Empty.ToString("D");
    private readonly List<ContentDatabase> _databases;
    private readonly string _sourceDatabase;
    private readonly List<PublishingTargetSettings> _targets;
    private readonly List<ItemChange> _changes = new();
    private readonly Dictionary<string, PublishJob> _publishJobs = new();
    private readonly Dictionary<string, RoleData> _roles = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<IndexData> _indexes;

    public object Sync { get; } = new();

    public SystemInfo System { get; }

    public HashSet<string> SupportedScopes { get; }

    /// <summary>Browser ids handed out by the telemetry endpoint.</summary>
    public ConcurrentDictionary<string, DateTimeOffset> BrowserIds { get; } = new();

    /// <summary>Every telemetry event received, in arrival order.</summary>
    public ConcurrentQueue<TelemetryEvent> TelemetryEvents { get; } = new();

    public bool IsScopeSupported(string? scope)
    {
        lock (Sync)
        {
            return scope != null && SupportedScopes.Contains(scope);
        }
    }

    /// <summary>The item at <paramref name="path"/> and, by scope, its children or descendants, parents before children.</summary>
    public List<ItemData> ItemTree(string database, string path, string scope)
    {
        lock (Sync)
        {
            var db = Database(database);
            if (db.Find(path) is not { } item)
            {
                return new List<ItemData>();
            }

            var items = scope switch
            {
                "SingleItem" => new[] { item },
                "ItemAndChildren" => db.Children(item.Id).Prepend(item),
                "ItemAndDescendants" => db.Descendants(item.Id).Prepend(item),
                "DescendantsOnly" => db.Descendants(item.Id),
                _ => throw new ArgumentException($"Unknown scope '{scope}'."),
            };
            return items.Select(i => i.WithPath(db.PathOf(i))).ToList();
        }
    }

    /// <summary>Creates the item or replaces the one with its id (a new parent or name moves or renames it).</summary>
    public OperationResult SaveItem(string database, ItemData item)
    {
        lock (Sync)
        {
            var db = Database(database);
            if (!Guid.TryParse(item.Id, out var id) || !Guid.TryParse(item.ParentId, out var parentId) || !Guid.TryParse(item.TemplateId, out var templateId))
            {
                return OperationResult.Fail(item.Name, "id, parentId and templateId must be Guids.");
            }

            if (!db.Items.ContainsKey(parentId))
            {
                return OperationResult.Fail(item.Name, $"The parent {parentId:D} does not exist in {db.Name}.");
            }

            if (db.Ancestors(parentId).Prepend(db.Items[parentId]).Any(a => a.Id == id.ToString("D")))
            {
                return OperationResult.Fail(item.Name, "An item cannot be moved below itself.");
            }

            item.Id = id.ToString("D");
            item.ParentId = parentId.ToString("D");
            item.TemplateId = templateId.ToString("D");
            item.SharedFields ??= new();
            item.Languages ??= new();
            item.Versions ??= new();
            db.Items[id] = item;
            var path = Record(db, item);
            return OperationResult.Ok(path, $"Saved {path} in {db.Name}.");
        }
    }

    /// <summary>Removes the item and its descendants.</summary>
    public OperationResult RecycleItem(string database, string id)
    {
        lock (Sync)
        {
            var db = Database(database);
            if (!Guid.TryParse(id, out var guid) || !db.Items.TryGetValue(guid, out var item))
            {
                return OperationResult.Fail(id, $"The item {id} does not exist in {db.Name}.");
            }

            var path = db.PathOf(item);
            var count = Remove(db, item);
            return OperationResult.Ok(path, $"Recycled {path} and {count - 1} descendants from {db.Name}.");
        }
    }

    /// <summary>The changes numbered above <paramref name="since"/> and the number of the last change.</summary>
    public ChangeFeed ItemChanges(int since)
    {
        lock (Sync)
        {
            return new ChangeFeed(_changes.Count, _changes.Skip(Math.Max(since, 0)).ToList());
        }
    }

    public List<string> PublishingTargets() => _targets.Select(t => t.Name).ToList();

    /// <summary>
    /// Copies items from the source database to the target's database: the given ids, else the item
    /// at <paramref name="path"/> (every root when none) with its descendants when
    /// <paramref name="subItems"/>. Missing ancestors are copied too; an item gone from the source
    /// is removed from the target with its descendants, and so are a listed item's children gone
    /// from the source. The job is done when this returns.
    /// </summary>
    public PublishJob Publish(string? path, List<string>? itemIds, string? target, bool subItems)
    {
        lock (Sync)
        {
            var targetSettings = target == null ? _targets.FirstOrDefault() : _targets.FirstOrDefault(t => t.Name.Equals(target, StringComparison.OrdinalIgnoreCase));
            if (targetSettings == null)
            {
                // A target the server does not have: the job is recorded as failed.
                var failed = new PublishJob(Guid.NewGuid().ToString("D"), 0, 10, "Failed");
                _publishJobs[failed.Id] = failed;
                return failed;
            }

            var source = Database(_sourceDatabase);
            var dest = Database(targetSettings.Database);
            var ids = new List<Guid>();
            var listed = itemIds is { Count: > 0 };
            if (listed)
            {
                ids.AddRange(itemIds.Select(Guid.Parse));
            }
            else
            {
                var roots = string.IsNullOrEmpty(path)
                    ? source.Children(EmptyId).Concat(dest.Children(EmptyId))
                    : new[] { source.Find(path) ?? dest.Find(path) }.OfType<ItemData>();
                foreach (var root in roots)
                {
                    ids.Add(Guid.Parse(root.Id));
                    if (subItems)
                    {
                        ids.AddRange(source.Descendants(root.Id).Concat(dest.Descendants(root.Id)).Select(i => Guid.Parse(i.Id)));
                    }
                }
            }

            var count = 0;
            var copied = new HashSet<string>();
            foreach (var id in ids.Distinct())
            {
                if (source.Items.TryGetValue(id, out var item))
                {
                    var missing = source.Ancestors(id).TakeWhile(a => !dest.Items.ContainsKey(Guid.Parse(a.Id))).Reverse();
                    foreach (var copy in missing.Append(item).Where(i => copied.Add(i.Id)))
                    {
                        dest.Items[Guid.Parse(copy.Id)] = copy.WithPath(null);
                        Record(dest, copy);
                        count++;
                    }

                    // A listed item takes out of the target the children the source no longer holds
                    // (the client publishes a recycled item by its parent's id).
                    foreach (var orphan in listed ? dest.Children(item.Id).Where(c => !source.Items.ContainsKey(Guid.Parse(c.Id))) : Enumerable.Empty<ItemData>())
                    {
                        count += Remove(dest, orphan);
                    }
                }
                else if (dest.Items.TryGetValue(id, out var gone))
                {
                    count += Remove(dest, gone);
                }
            }

            var job = new PublishJob(Guid.NewGuid().ToString("D"), count, 30, "Completed");
            _publishJobs[job.Id] = job;
            return job;
        }
    }

    public PublishJob PublishingStatus(string? id)
    {
        lock (Sync)
        {
            return id != null && _publishJobs.TryGetValue(id, out var job) ? job : new PublishJob(id ?? "", 0, 0, "NotFound");
        }
    }

    /// <summary>
    /// Roles matching any predicate: the domain (before the first backslash) equals the predicate's
    /// domain ignoring case, and the name (after the last backslash) matches its pattern as a regex.
    /// </summary>
    public List<RoleData> Roles(List<RolePredicate>? predicates)
    {
        lock (Sync)
        {
            return _roles.Values
                .Where(role => predicates == null || predicates.Any(p =>
                    role.RoleName.Split('\\')[0].Equals(p.Domain, StringComparison.OrdinalIgnoreCase)
                    && Regex.IsMatch(role.RoleName.Split('\\')[^1], p.Pattern ?? "", RegexOptions.IgnoreCase)))
                .Select(role => new RoleData { RoleName = role.RoleName, MemberOfRoles = role.MemberOfRoles.ToList(), SerializedItemId = role.SerializedItemId })
                .ToList();
        }
    }

    /// <summary>Runs the commands in order; one result each.</summary>
    public List<OperationResult> PushRoleCommands(List<RoleCommand> commands)
    {
        lock (Sync)
        {
            return commands.Select(Run).ToList();
        }

        OperationResult Run(RoleCommand command)
        {
            var name = command.RoleData?.RoleName;
            if (string.IsNullOrEmpty(name))
            {
                return OperationResult.Fail(name, "A role command needs roleData with a roleName.");
            }

            _roles.TryGetValue(name, out var role);
            if (command.RoleCommandType == "CreateRole")
            {
                if (role != null)
                {
                    return OperationResult.Fail(name, $"Role {name} already exists.");
                }

                _roles[name] = new RoleData { RoleName = name, MemberOfRoles = command.RoleData!.MemberOfRoles?.ToList() ?? new(), SerializedItemId = command.RoleData.SerializedItemId };
                return OperationResult.Ok(name, $"Role {name} created.");
            }

            if (role == null)
            {
                return OperationResult.Fail(name, $"Role {name} does not exist.");
            }

            var parent = command.ParentRoleData?.RoleName;
            if (command.RoleCommandType is "AssignRole" or "UnassignRole" && (parent == null || !_roles.ContainsKey(parent)))
            {
                return OperationResult.Fail(name, $"Parent role {parent} does not exist.");
            }

            switch (command.RoleCommandType)
            {
                case "UpdateRole":
                    role.MemberOfRoles = command.RoleData!.MemberOfRoles?.ToList() ?? new();
                    role.SerializedItemId = command.RoleData.SerializedItemId;
                    return OperationResult.Ok(name, $"Role {name} updated.");
                case "RemoveRole":
                    _roles.Remove(name);
                    foreach (var other in _roles.Values)
                    {
                        other.MemberOfRoles.RemoveAll(r => r.Equals(name, StringComparison.OrdinalIgnoreCase));
                    }

                    return OperationResult.Ok(name, $"Role {name} removed.");
                case "AssignRole":
                    if (!role.MemberOfRoles.Contains(parent!, StringComparer.OrdinalIgnoreCase))
                    {
                        role.MemberOfRoles.Add(parent!);
                    }

                    return OperationResult.Ok(name, $"Role {parent} assigned to {name}.");
                default:
                    role.MemberOfRoles.RemoveAll(r => r.Equals(parent, StringComparison.OrdinalIgnoreCase));
                    return OperationResult.Ok(name, $"Role {parent} unassigned from {name}.");
            }
        }
    }

    /// <summary>The indexes, those over <paramref name="database"/> when given.</summary>
    public List<IndexData> Indexes(string? database)
    {
        lock (Sync)
        {
            return _indexes.Where(i => database == null || i.Database.Equals(database, StringComparison.OrdinalIgnoreCase)).Select(i => i with { }).ToList();
        }
    }

    /// <summary>
    /// Marks the named indexes' managed schema populated (<paramref name="rebuild"/> false) or
    /// rebuilds them: each then holds as many documents as its database has items.
    /// </summary>
    public List<IndexData> UpdateIndexes(List<string> names, bool rebuild)
    {
        lock (Sync)
        {
            var indexes = names.Select(n => _indexes.FirstOrDefault(i => i.Name.Equals(n, StringComparison.OrdinalIgnoreCase))
                                            ?? throw new ArgumentException($"Unknown index '{n}'.")).ToList();
            foreach (var index in indexes)
            {
                if (rebuild)
                {
                    index.ItemCount = Database(index.Database).Items.Count;
                    index.State = "Built";
                }
                else
                {
                    index.SchemaPopulated = true;
                }
            }

            return indexes.Select(i => i with { }).ToList();
        }
    }

    private ContentDatabase Database(string name) =>
        _databases.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
        ?? throw new ArgumentException($"Unknown database '{name}'.");

    private string Record(ContentDatabase db, ItemData item)
    {
        var path = db.PathOf(item);
        _changes.Add(new ItemChange(db.Name, item.Id, path));
        return path;
    }

    /// <summary>Removes the item and its descendants, recording each with its former path; returns how many.</summary>
    private int Remove(ContentDatabase db, ItemData item)
    {
        var gone = db.Descendants(item.Id).Prepend(item).Select(i => new ItemChange(db.Name, i.Id, db.PathOf(i))).ToList();
        foreach (var change in gone)
        {
            db.Items.Remove(Guid.Parse(change.Id));
        }

        _changes.AddRange(gone);
        return gone.Count;
    }

    /// <summary>One content tree. Items whose parent id is the empty Guid are roots.</summary>
    private sealed class ContentDatabase(string name)
    {
        public string Name { get; } = name;

        public Dictionary<Guid, ItemData> Items { get; } = new();

        public IEnumerable<ItemData> Children(string parentId) =>
            Items.Values.Where(i => i.ParentId == parentId).OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ToList();

        public IEnumerable<ItemData> Descendants(string id) => Children(id).SelectMany(c => Descendants(c.Id).Prepend(c));

        /// <summary>Parent, grandparent and so on up to the root.</summary>
        public IEnumerable<ItemData> Ancestors(Guid id)
        {
            for (var item = Items.GetValueOrDefault(id); item != null && Items.TryGetValue(Guid.Parse(item.ParentId), out item);)
            {
                yield return item;
            }
        }

        public string PathOf(ItemData item) => string.Concat(Ancestors(Guid.Parse(item.Id)).Reverse().Append(item).Select(i => "/" + i.Name));

        /// <summary>The item at a path such as /sitecore/content/Home, names compared ignoring case.</summary>
        public ItemData? Find(string path)
        {
            var names = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            ItemData? item = null;
            foreach (var name in names)
            {
                var parentId = item?.Id ?? EmptyId;
                item = Items.Values.FirstOrDefault(i => i.ParentId == parentId && i.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    return null;
                }
            }

            return item;
        }
    }
}

public sealed class SystemInfo
{
    public string? SitecoreInfo { get; set; }

    public ModuleInfo ManagementServices { get; set; } = new();
}

public sealed class ModuleInfo
{
    public string? Name { get; set; }

    public string? Version { get; set; }
}

public sealed record ScopeValidation(string? Scope, bool Supported);

/// <summary>An item as saved and read over GraphQL (Guids as strings in "D" form).</summary>
public sealed class ItemData
{
    public string Id { get; set; } = "";

    public string ParentId { get; set; } = "";

    public string Name { get; set; } = "";

    public string TemplateId { get; set; } = "";

    public List<FieldData>? SharedFields { get; set; }

    public List<LanguageData>? Languages { get; set; }

    public List<VersionData>? Versions { get; set; }

    /// <summary>Only set on the copies <see cref="State.ItemTree"/> hands out.</summary>
    public string? Path { get; set; }

    /// <summary>A copy sharing the field lists, which are never changed after a save.</summary>
    public ItemData WithPath(string? path)
    {
        var copy = (ItemData)MemberwiseClone();
        copy.Path = path;
        return copy;
    }
}

public sealed class FieldData
{
    public string? FieldId { get; set; }

    public string? NameHint { get; set; }

    public string? Value { get; set; }

    public string? BlobId { get; set; }
}

public sealed class LanguageData
{
    public string? Language { get; set; }

    public List<FieldData>? Fields { get; set; }
}

public sealed class VersionData
{
    public string? Language { get; set; }

    public int VersionNumber { get; set; }

    public List<FieldData>? Fields { get; set; }
}

public sealed record ItemChange(string Database, string Id, string Path);

public sealed record ChangeFeed(int Cursor, List<ItemChange> Changes);

public sealed record IndexData
{
    public string Name { get; init; } = "";

    public string Database { get; init; } = "";

    /// <summary>NotBuilt until the first rebuild, then Built.</summary>
    public string State { get; set; } = "";

    /// <summary>Items of the database at the last rebuild.</summary>
    public int ItemCount { get; set; }

    public bool SchemaPopulated { get; set; }
}

public sealed record PublishJob(string Id, int ProcessedCount, int StateCode, string StateName);

public sealed class RoleData
{
    /// <summary>"domain\name".</summary>
    public string RoleName { get; set; } = "";

    public List<string> MemberOfRoles { get; set; } = new();

    /// <summary>Kept as the client sent it with the role.</summary>
    public string? SerializedItemId { get; set; }
}

public sealed class RolePredicate
{
    public string? Domain { get; set; }

    public string? Pattern { get; set; }
}

public sealed class RoleCommand
{
    public RoleData? RoleData { get; set; }

    public RoleData? ParentRoleData { get; set; }

    public string RoleCommandType { get; set; } = "";
}

public sealed record OperationMessage(string LogLevel, EventId EventID, string Message);

public sealed record OperationResult(bool Success, string? Name, List<OperationMessage> Messages)
{
    public static OperationResult Ok(string? name, string message) => new(true, name, new() { new("Information", default, message) });

    public static OperationResult Fail(string? name, string message) => new(false, name, new() { new("Error", default, message) });
}

public sealed record TelemetryEvent(DateTimeOffset Received, string ClientKey, string Message, string? Type, string? BrowserId);
