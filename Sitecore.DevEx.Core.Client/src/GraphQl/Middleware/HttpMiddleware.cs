/*
 * Stores processors in a list and loops over it on each Process call. A processor that throws ends
 * the loop, so later processors do not run for that value.
 */
using System;
using System.Collections.Generic;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;

namespace Sitecore.DevEx.Core.Client.GraphQl.Middleware
{
  public class HttpMiddleware<T> : IHttpMiddleware<T>
  {
    private readonly List<IProcessable<T>> _processors = new List<IProcessable<T>>();

    public IHttpMiddleware<T> AddProcessor(IProcessable<T> processor)
    {
      _processors.Add(processor ?? throw new ArgumentNullException(nameof(processor)));
      return this;
    }

    public void Process(T args)
    {
      foreach (IProcessable<T> processor in _processors)
        processor.Process(args);
    }
  }
}
