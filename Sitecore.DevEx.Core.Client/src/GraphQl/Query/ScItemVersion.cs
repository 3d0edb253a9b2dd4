/*
 * Concrete type that ClientConfigurationStrategy maps IItemVersion onto. The debugger display
 * shows language#version, for example en#2 for the second English version.
 */
using Sitecore.DevEx.Serialization.Models;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sitecore.DevEx.Core.Client.GraphQl.Query
{
  [DebuggerDisplay("{Language}#{VersionNumber}")]
  internal class ScItemVersion : IItemVersion
  {
    public IEnumerable<IItemFieldValue> Fields { get; set; }
    public string Language { get; set; }
    public int VersionNumber { get; set; }
  }
}
