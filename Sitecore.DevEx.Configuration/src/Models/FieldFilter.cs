/*
 * One excluded field: its GUID string and a free-text description.
 */
namespace Sitecore.DevEx.Configuration.Models
{
  public class FieldFilter
  {
    public string FieldId { get; set; }

    public string Description { get; set; }
  }
}
