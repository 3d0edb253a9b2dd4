/*
 * Converts items to and from YAML through private classes whose properties mirror the file's keys,
 * while YamlFile does the YamlDotNet reading and writing. Reading turns each language entry into
 * one set of unversioned fields plus that language's versions. Writing gathers every language
 * named by either unversioned fields or versions and regroups them under it. Languages are sorted
 * ordinally, versions by number and fields by ID, and empty lists are dropped, so the same item
 * content gives the same text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Models;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml
{
  /// <summary>
  /// One item per .yml file, in the key layout of the common YAML item format: ID, Parent,
  /// Template, Path, DB, SharedFields, and Languages with their unversioned Fields and Versions.
  /// </summary>
  public class YamlSerializationFormatter : ISerializationFormatter
  {
    public string Extension => ".yml";

    public Task<IFilesystemItemData> ReadSerializedItem(Stream stream, string path)
    {
      var file = YamlFile.Read<ItemFile>(stream, path);
      // ID and Path are the only required keys. A missing Parent or Template becomes Guid.Empty.
      if (file?.ID == null || file.Path == null)
      {
        throw new YamlFormatException($"{path} holds no item (ID and Path are required).");
      }

      var item = new FilesystemItemData
      {
        Id = file.ID.Value,
        ParentId = file.Parent ?? Guid.Empty,
        TemplateId = file.Template ?? Guid.Empty,
        Path = ItemPath.FromPathString(file.Path),
        Db = file.DB,
        PhysicalPath = path,
        SharedFields = Read(file.SharedFields)
      };
      foreach (var language in file.Languages ?? new List<LanguageFile>())
      {
        // Every language entry adds one unversioned entry, even one with no Fields, so such an
        // entry reads back as an empty field list.
        item.UnversionedFields.Add(new ItemLanguage { Language = language.Language, Fields = Read(language.Fields) });
        item.Versions.AddRange((language.Versions ?? new List<VersionFile>())
          .Select(version => new ItemVersion { Language = language.Language, VersionNumber = version.Version, Fields = Read(version.Fields) }));
      }

      return Task.FromResult<IFilesystemItemData>(item);
    }

    public Task WriteSerializedItem(IItemData item, Stream stream)
    {
      // Each language is listed once, however many entries name it. For example, unversioned en
      // with versions en 1, en 2 and da 1 gives the languages da, en in that order.
      var languages = (item.UnversionedFields ?? Enumerable.Empty<IItemLanguage>()).Select(l => l.Language)
        .Concat((item.Versions ?? Enumerable.Empty<IItemVersion>()).Select(v => v.Language))
        .Distinct()
        .OrderBy(l => l, StringComparer.Ordinal);
      // Languages, versions and field lists that come out empty are set to null, which OmitNull
      // then leaves out of the file.
      YamlFile.Write(new ItemFile
      {
        ID = item.Id,
        Parent = item.ParentId,
        Template = item.TemplateId,
        Path = item.Path.ToPathString(),
        DB = item.Db,
        SharedFields = Write(item.SharedFields),
        Languages = NullIfEmpty(languages.Select(language => new LanguageFile
        {
          Language = language,
          Fields = Write(item.UnversionedFields?.FirstOrDefault(l => l.Language == language)?.Fields),
          Versions = NullIfEmpty(item.Versions?.Where(v => v.Language == language).OrderBy(v => v.VersionNumber)
            .Select(v => new VersionFile { Version = v.VersionNumber, Fields = Write(v.Fields) }))
        }))
      }, stream);
      return Task.CompletedTask;
    }

    /// <summary>
    /// A null or missing field value reads as an empty string, and a null list as no fields.
    /// </summary>
    private static List<ItemFieldValue> Read(List<FieldFile> fields) =>
      (fields ?? new List<FieldFile>()).Select(f => new ItemFieldValue { FieldId = f.ID, NameHint = f.Hint, Value = f.Value ?? string.Empty, BlobId = f.BlobID }).ToList();

    /// <summary>
    /// Fields are sorted by ID so that the file's order does not depend on the order of the source.
    /// </summary>
    private static List<FieldFile> Write(IEnumerable<IItemFieldValue> fields) =>
      NullIfEmpty(fields?.OrderBy(f => f.FieldId).Select(f => new FieldFile { ID = f.FieldId, Hint = f.NameHint, Value = f.Value, BlobID = f.BlobId }));

    /// <summary>
    /// An empty list is left out of the file, like a missing one.
    /// </summary>
    private static List<T> NullIfEmpty<T>(IEnumerable<T> items)
    {
      var list = items?.ToList();
      // A lifted comparison with null is false, so both a null and an empty input give null.
      return list?.Count > 0 ? list : null;
    }

    /// <summary>
    /// The YAML keys are the property names as declared, because neither builder sets a naming
    /// convention.
    /// </summary>
    private class ItemFile
    {
      public Guid? ID { get; set; }
      public Guid? Parent { get; set; }
      public Guid? Template { get; set; }
      public string Path { get; set; }
      public string DB { get; set; }
      public List<FieldFile> SharedFields { get; set; }
      public List<LanguageFile> Languages { get; set; }
    }

    private class FieldFile
    {
      /// <summary>
      /// ID is a non-nullable Guid, so a field entry without an ID reads as Guid.Empty.
      /// </summary>
      public Guid ID { get; set; }
      public string Hint { get; set; }
      public Guid? BlobID { get; set; }
      public string Value { get; set; }
    }

    private class LanguageFile
    {
      public string Language { get; set; }
      public List<FieldFile> Fields { get; set; }
      public List<VersionFile> Versions { get; set; }
    }

    private class VersionFile
    {
      public int Version { get; set; }
      public List<FieldFile> Fields { get; set; }
    }
  }

  /// <summary>
  /// Raised when a file does not parse, or parses but holds no item or role, and carries the file
  /// path in its message.
  /// </summary>
  public class YamlFormatException : Exception, IMessageOnlyException
  {
    public YamlFormatException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
  }

  /// <summary>
  /// Reads and writes one YAML document per file; keys as the class names them, unknown keys
  /// ignored, empty values left out.
  /// </summary>
  internal static class YamlFile
  {
    public static T Read<T>(Stream stream, string path)
    {
      try
      {
        // leaveOpen keeps the caller's stream open for the caller to dispose, and a byte-order
        // mark in the file overrides the UTF-8 default.
        using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
        {
          // Unknown keys are ignored, so a file with extra keys still reads.
          return new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<T>(reader);
        }
      }
      catch (YamlException e)
      {
        throw new YamlFormatException($"{path} is not a valid serialized file: {e.Message}", e);
      }
    }

    public static void Write<T>(T value, Stream stream)
    {
      // UTF8Encoding(false) writes no byte-order mark, and disposing the writer flushes it while
      // leaving the stream open.
      using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true))
      {
        // Each file starts with a document marker and uses \n line endings on every platform.
        writer.Write("---\n");
        new SerializerBuilder().ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull).WithNewLine("\n").Build().Serialize(writer, value);
      }
    }
  }
}
