/*
 * Mutable holder that ClientConfigurationStrategy binds IItemFieldValue to when deserializing. The
 * debugger display shows its name hint and field ID.
 */
using System;
using System.Diagnostics;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Core.Client.GraphQl.Query
{
  [DebuggerDisplay("{NameHint} ({FieldId})")]
  internal class ScItemFieldValue : IItemFieldValue
  {
    public Guid FieldId { get; set; }
    public string NameHint { get; set; }
    public string Value { get; set; }
    public Guid? BlobId { get; set; }
  }
}
