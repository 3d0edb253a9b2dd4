using System.IO;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Models;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting
{
  /// <summary>
  /// Reads and writes one serialized item per file.
  /// </summary>
  public interface ISerializationFormatter
  {
    /// <summary>
    /// The file extension, with its dot.
    /// </summary>
    string Extension { get; }

    Task<IFilesystemItemData> ReadSerializedItem(Stream stream, string path);

    Task WriteSerializedItem(IItemData item, Stream stream);
  }

  /// <summary>
  /// Reads and writes one serialized role per file.
  /// </summary>
  public interface IRoleSerializationFormatter
  {
    string FileExtension { get; }

    Task<IRoleData> ReadSerializedRole(Stream stream, string path);

    Task WriteSerializedRole(IRoleData role, Stream stream);
  }
}
