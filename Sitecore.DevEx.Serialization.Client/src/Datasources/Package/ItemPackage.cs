/*
 * Keeps items, roles and module configurations in one zip archive, and serves as an ITreeDataStore
 * that a sync can read from or write into. All content lives in memory: _entries maps entry names
 * to bytes, and _items holds parsed items. Opened FromPackage, the constructor loads every entry
 * and parses those under items/. Opened ToPackage, the file must not exist yet, writes only fill
 * memory, and FinishWritingItemData serializes the items into entries and writes the archive once.
 * Module configurations and roles are stored as raw entries at once, while items stay parsed
 * objects until that final step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration.ModuleConfiguration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Models;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Package
{
  /// <summary>
  /// Write and Unpack have the same values as ToPackage and FromPackage, so either name selects the
  /// same behaviour.
  /// </summary>
  public enum PackageMode
  {
    ToPackage,
    FromPackage,
    Write = ToPackage,
    Unpack = FromPackage
  }

  /// <summary>
  /// Roles as an item package holds them, by entry path.
  /// </summary>
  public interface IItemPackage
  {
    Task WriteRoleData(string entryPath, IRoleData role);

    /// <summary>
    /// The roles whose entries lie in the folder.
    /// </summary>
    Task<IEnumerable<IRoleData>> ReadRoleData(string entryFolder);
  }

  /// <summary>
  /// An .itempackage: one zip file holding module configurations (modules/&lt;namespace&gt;.json),
  /// items (items/&lt;database&gt;/&lt;id&gt;.yml) and roles (at the entry paths the role store gives).
  /// Written whole by FinishWritingItemData; read whole when opened to unpack.
  /// </summary>
  public class ItemPackage : IItemPackage, ITreeDataStore, IDisposable
  {
    private const string ModulesFolder = "modules/";
    private const string ItemsFolder = "items/";
    private readonly FileInfo _file;
    private readonly ISerializationFormatter _formatter;
    private readonly IRoleSerializationFormatter _roleFormatter = new YamlRoleSerializationFormatter();
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Ordinal keys make the folder prefix checks case-sensitive. A later write to the same name
    /// replaces the earlier bytes.
    /// </summary>
    private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>(StringComparer.Ordinal);
    private readonly List<IItemData> _items = new List<IItemData>();

    public ItemPackage(PackageMode mode, FileInfo file, ISerializationFormatter formatter, ILoggerFactory loggerFactory)
    {
      _file = file ?? throw new ArgumentNullException(nameof(file));
      _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
      if (mode == PackageMode.FromPackage)
      {
        if (!file.Exists)
        {
          throw new FileNotFoundException($"Package {file.FullName} does not exist.", file.FullName);
        }

        // The archive is disposed right after loading, so no file handle stays open while the
        // package is in use.
        using (var zip = ZipFile.OpenRead(file.FullName))
        {
          foreach (var entry in zip.Entries)
          {
            using (var stream = entry.Open())
            using (var memory = new MemoryStream())
            {
              stream.CopyTo(memory);
              _entries[entry.FullName] = memory.ToArray();
            }
          }
        }

        foreach (var entry in _entries.Where(e => e.Key.StartsWith(ItemsFolder, StringComparison.Ordinal)))
        {
          // Each item entry is parsed synchronously, with its entry name passed along. A malformed
          // entry makes the constructor throw.
          _items.Add(_formatter.ReadSerializedItem(new MemoryStream(entry.Value), entry.Key).GetAwaiter().GetResult());
        }
      }
      else if (file.Exists)
      {
        // In ToPackage mode an existing file is refused at construction, before any data is
        // gathered.
        throw new IOException($"Package {file.FullName} already exists.");
      }
    }

    public Task WriteModuleConfigurations(SerializationModuleConfigurationCollection modules)
    {
      var serializer = JsonSerializer.Create(ModuleFileSettings.Create());
      foreach (var module in modules)
      {
        using (var writer = new StringWriter())
        {
          serializer.Serialize(writer, module);
          // One entry per module, named by its namespace: Project.Site becomes
          // modules/Project.Site.json. Of two modules with the same namespace, only the last one
          // remains.
          _entries[ModulesFolder + module.Namespace + ".json"] = Encoding.UTF8.GetBytes(writer.ToString());
        }
      }

      return Task.CompletedTask;
    }

    public Task<SerializationModuleConfigurationCollection> ReadModuleConfigurations(List<string> include, List<string> exclude)
    {
      var serializer = JsonSerializer.Create(ModuleFileSettings.Create());
      var modules = _entries.Where(e => e.Key.StartsWith(ModulesFolder, StringComparison.Ordinal)).Select(entry =>
      {
        using (var reader = new JsonTextReader(new StreamReader(new MemoryStream(entry.Value))))
        {
          var module = serializer.Deserialize<SerializationModuleConfiguration>(reader);
          // Each module records the package entry it came from. Each include gets a PhysicalPath
          // built from the file name, the namespace and the include name, for example
          // site.itempackage/Project.Site/content.
          module.SourceIdentifier = _file.Name + "/" + entry.Key;
          foreach (var include in module.Items?.Includes ?? new List<FilesystemTreeSpec>())
          {
            include.PhysicalPath = $"{_file.Name}/{module.Namespace}/{include.Name}";
          }

          return module;
        }
      }).ToList();
      // Choosing modules by the include and exclude lists is left to CreateSubset.
      return Task.FromResult(new SerializationModuleConfigurationCollection(modules, _loggerFactory).CreateSubset(include, exclude));
    }

    public async Task WriteRoleData(string entryPath, IRoleData role)
    {
      using (var stream = new MemoryStream())
      {
        await _roleFormatter.WriteSerializedRole(role, stream).ConfigureAwait(false);
        // Role writes lock _entries, so concurrent role writes do not touch the dictionary at the
        // same time.
        lock (_entries)
        {
          // Directory separators become '/', so with '\' as the separator roles\x.yml is stored as
          // roles/x.yml.
          _entries[entryPath.Replace(Path.DirectorySeparatorChar, '/')] = stream.ToArray();
        }
      }
    }

    public async Task<IEnumerable<IRoleData>> ReadRoleData(string entryFolder)
    {
      // The trailing '/' keeps folder roles from also matching entries under rolesold/, and a
      // trailing separator in the argument gives the same folder.
      string folder = entryFolder.Replace(Path.DirectorySeparatorChar, '/').TrimEnd('/') + "/";
      var roles = new List<IRoleData>();
      foreach (var entry in _entries.Where(e => e.Key.StartsWith(folder, StringComparison.Ordinal)))
      {
        roles.Add(await _roleFormatter.ReadSerializedRole(new MemoryStream(entry.Value), entry.Key).ConfigureAwait(false));
      }

      return roles;
    }

    public async Task FinishWritingItemData()
    {
      foreach (var item in _items)
      {
        using (var stream = new MemoryStream())
        {
          await _formatter.WriteSerializedItem(item, stream).ConfigureAwait(false);
          // The entry name joins the database and the id in hyphenated D form under items/, with
          // the formatter's extension. An item that is written several times is serialized only
          // here, once.
          _entries[$"{ItemsFolder}{item.Db}/{item.Id:D}{_formatter.Extension}"] = stream.ToArray();
        }
      }

      _file.Directory?.Create();
      // Create mode opens the file as new, so a second call, or a file created in the meantime,
      // fails with an IOException and nothing is overwritten.
      using (var zip = ZipFile.Open(_file.FullName, ZipArchiveMode.Create))
      {
        foreach (var entry in _entries)
        {
          using (var stream = zip.CreateEntry(entry.Key).Open())
          {
            stream.Write(entry.Value, 0, entry.Value.Length);
          }
        }
      }
    }

    /// <summary>
    /// Items are already in memory, so this only counts them; an item inside two of the given
    /// subtrees is counted twice.
    /// </summary>
    public Task<long> Initialize(IReadOnlyList<TreeSpec> subtrees, CancellationToken cancellationToken) =>
      Task.FromResult((long)subtrees.Sum(subtree => GetItems(subtree).Count));

    public IReadOnlyList<IItemData> GetItems(TreeSpec subtree)
    {
      // A plain TreeSpec, or one without a database, reads master.
      string database = (subtree as FilesystemTreeSpec)?.Database ?? "master";
      lock (_items)
      {
        return _items.Where(i => string.Equals(i.Db, database, StringComparison.OrdinalIgnoreCase) && TreeSpec.Depth(subtree.Path, i.Path) != null).ToList();
      }
    }

    public Task WriteItem(IItemData item, IItemData existing, TreeSpec subtree, CancellationToken cancellationToken)
    {
      // The package stores a copy, so later changes to the caller's object do not reach it. The
      // database comes from the subtree when it names one.
      var copy = ItemData.CopyOf<ItemData>(item);
      copy.Db = (subtree as FilesystemTreeSpec)?.Database ?? item.Db;
      lock (_items)
      {
        // Any stored item with the same id and database is replaced, so existing is not needed.
        _items.RemoveAll(i => i.Id == item.Id && i.Db == copy.Db);
        _items.Add(copy);
      }

      return Task.CompletedTask;
    }

    public Task RemoveItem(IItemData item, TreeSpec subtree, CancellationToken cancellationToken)
    {
      lock (_items)
      {
        // Removes the item and every stored item beneath its path in the same database.
        _items.RemoveAll(i => i.Db == item.Db && TreeSpec.Depth(item.Path, i.Path) != null);
      }

      return Task.CompletedTask;
    }

    public void Dispose()
    {
    }

    public override string ToString() => _file.Name;
  }
}
