/*
 * Reads an assembly's file version as major.minor.build text, using the entry assembly by default,
 * and can parse that text into a Version.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Sitecore.DevEx.Client.Services
{
  public class AssemblyService : IAssemblyService
  {
    public string GetCurrentAssemblyVersion(Type type = null)
    {
      string assemblyPath = type == null ? Assembly.GetEntryAssembly()?.Location : type.Assembly.Location;

      // Location is empty for an assembly loaded without a file, and the entry assembly can be
      // null, so both fall back to 0.0.0.
      if (string.IsNullOrEmpty(assemblyPath))
      {
        return "0.0.0";
      }

      var assemblyFileInfo = FileVersionInfo.GetVersionInfo(assemblyPath);
      return $"{assemblyFileInfo.FileMajorPart}.{assemblyFileInfo.FileMinorPart}.{assemblyFileInfo.FileBuildPart}";
    }

    public Version GetAssemblyVersion(Type type)
    {
      return new Version(GetCurrentAssemblyVersion(type));
    }
  }
}
