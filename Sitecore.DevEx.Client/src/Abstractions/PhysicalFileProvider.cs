/*
 * Implements the file provider by passing each call unchanged to System.IO.Directory, so its path
 * forms, ordering and exceptions apply as they are.
 */
using System.IO;

namespace Sitecore.DevEx.Client.Abstractions
{
  public class PhysicalFileProvider : IFileProvider
  {
    public string[] GetFiles(string path)
    {
      return Directory.GetFiles(path);
    }

    public string[] GetDirectories(string path)
    {
      return Directory.GetDirectories(path);
    }

    public string[] GetDirectories(string path, string searchPattern)
    {
      return Directory.GetDirectories(path, searchPattern);
    }
  }
}
