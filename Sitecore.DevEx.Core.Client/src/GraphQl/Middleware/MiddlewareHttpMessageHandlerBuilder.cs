using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Http;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;

namespace Sitecore.DevEx.Core.Client.GraphQl.Middleware
{
  /// <summary>
  /// The handler builder of every named client. The client of <see cref="SitecoreApiClient"/>
  /// also gets a handler that runs the response middleware on each reply, so the version guard
  /// sees the management service's replies and no one else's.
  /// </summary>
  public class MiddlewareHttpMessageHandlerBuilder : HttpMessageHandlerBuilder
  {
    private readonly IHttpMiddleware<Task<HttpResponseMessage>> _responseMiddleware;

    public MiddlewareHttpMessageHandlerBuilder(IHttpMiddleware<Task<HttpResponseMessage>> responseMiddleware, IServiceProvider services)
    {
      _responseMiddleware = responseMiddleware ?? throw new ArgumentNullException(nameof(responseMiddleware));
      Services = services;
    }

    public override string Name { get; set; }

    public override HttpMessageHandler PrimaryHandler { get; set; } = new HttpClientHandler();

    public override IList<DelegatingHandler> AdditionalHandlers { get; } = new List<DelegatingHandler>();

    public override IServiceProvider Services { get; }

    public override HttpMessageHandler Build()
    {
      var handlers = new List<DelegatingHandler>(AdditionalHandlers);
      if (Name == SitecoreApiClient.HttpClientName)
        handlers.Add(new ResponseMiddlewareHandler(_responseMiddleware));
      return CreateHandlerPipeline(PrimaryHandler, handlers);
    }

    private class ResponseMiddlewareHandler : DelegatingHandler
    {
      private readonly IHttpMiddleware<Task<HttpResponseMessage>> _middleware;

      public ResponseMiddlewareHandler(IHttpMiddleware<Task<HttpResponseMessage>> middleware)
      {
        _middleware = middleware;
      }

      protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
      {
        HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The processors take the finished task, so reading its Result does not block.
        _middleware.Process(Task.FromResult(response));
        return response;
      }
    }
  }
}
