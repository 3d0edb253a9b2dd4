namespace Sitecore.DevEx.Core.Client.GraphQl.Interfaces
{
  /// <summary>
  /// Runs its processors, in the order they were added, on each value.
  /// </summary>
  public interface IHttpMiddleware<T>
  {
    void Process(T args);

    /// <summary>
    /// Appends a processor and returns this middleware.
    /// </summary>
    IHttpMiddleware<T> AddProcessor(IProcessable<T> processor);
  }
}
