using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.CorePredicate.Interfaces
{
    /// <summary>
    /// A predicate made of a list of items, any of which may match.
    /// </summary>
    public interface IEnumerablePredicate<out T>
    {
        IEnumerable<T> Predicates { get; }
    }
}
