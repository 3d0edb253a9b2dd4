/*
 * Concrete type that ClientConfigurationStrategy maps IItemLanguage onto, holding one language's
 * field values. The debugger display shows the language.
 */
using Sitecore.DevEx.Serialization.Models;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sitecore.DevEx.Core.Client.GraphQl.Query
{
  [DebuggerDisplay("{Language}")]
  internal class ScItemLanguage : IItemLanguage
  {
    public IEnumerable<IItemFieldValue> Fields { get; set; }
    public string Language { get; set; }
  }
}
