/*
 * Contract for reading assembly file versions as text or as a Version.
 */
using System;

namespace Sitecore.DevEx.Client.Services
{
  public interface IAssemblyService
  {
    string GetCurrentAssemblyVersion(Type type = null);

    Version GetAssemblyVersion(Type type);
  }
}
