/*
 * Abstracts listing a directory's files and subdirectories behind an interface.
 */
namespace Sitecore.DevEx.Client.Abstractions
{
  public interface IFileProvider
  {
    string[] GetFiles(string path);

    string[] GetDirectories(string path);

    string[] GetDirectories(string path, string searchPattern);
  }
}
