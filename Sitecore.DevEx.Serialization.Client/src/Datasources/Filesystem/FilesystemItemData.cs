using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem
{
  public interface IFilesystemItemMetadata : IItemMetadata
  {
    /// <summary>
    /// The file the item was read from or written to.
    /// </summary>
    string PhysicalPath { get; }
  }

  public interface IFilesystemItemData : IItemData, IFilesystemItemMetadata
  {
  }

  public class FilesystemItemData : ItemData, IFilesystemItemData
  {
    public string PhysicalPath { get; set; }
  }
}
