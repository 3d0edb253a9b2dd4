/*
 * Holds one pair of field values, one from each side of a comparison; both are set once in the
 * constructor and are read-only after that.
 */
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Comparison
{
  public class FieldComparisonResult
  {
    public FieldComparisonResult(IItemFieldValue leftField, IItemFieldValue rightField)
    {
      LeftField = leftField;
      RightField = rightField;
    }

    public IItemFieldValue LeftField { get; }

    public IItemFieldValue RightField { get; }
  }
}
