namespace Sitecore.DevEx.Core.Client.GraphQl.Interfaces
{
  /// <summary>
  /// One step a middleware runs on each value passing through it.
  /// </summary>
  public interface IProcessable<T>
  {
    void Process(T args);
  }
}
