/*
 * One entry of the validateScopes reply, read from its scope and supported fields.
 */
namespace Sitecore.DevEx.Core.Client.GraphQl.Scopes.Models
{
  public class ScopeValidationResult
  {
    public string Scope { get; set; }

    public bool Supported { get; set; }
  }
}
