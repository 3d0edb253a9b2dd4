/*
 * Exercises the Sitecore API client against a fake HTTP handler. The constructor builds a service
 * provider whose named HttpClient is routed to ReplyHandler. Each test sets the reply, calls the
 * client directly or through ScopesApiClient, and then inspects what the handler captured. The
 * tests cover three outcomes: GraphQL errors surface as GraphQLException, data replies are mapped
 * from the selected JSON token, and a reply without the CLI version header is refused. Because the
 * handler records each request and its body, the URI, headers and JSON payload can be asserted
 * after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Exceptions;
using GraphQL.Common.Request;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Core.Client.GraphQl.Exceptions;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes;
using Xunit;

namespace Sitecore.DevEx.Configuration.Tests
{
  /// <summary>
  /// The client wired as AddSitecoreApiClient wires it, with the network replaced by a handler
  /// that answers every request with one JSON body.
  /// </summary>
  public class SitecoreApiClientTests : IDisposable
  {
    /// <summary>
    /// One handler lives as long as the provider, and tests change its Body and EchoVersion before
    /// calling the client. xUnit creates a new test class instance per test, so these settings do
    /// not carry over between tests.
    /// </summary>
    private readonly ReplyHandler _handler = new ReplyHandler();
    private readonly ServiceProvider _services;

    public SitecoreApiClientTests()
    {
      // The configuration storage reports CLI version 5.2.113. That value is expected in the
      // outgoing sitecore-graphql-cli-version header and is echoed back by the handler.
      var services = new ServiceCollection()
        .AddLogging()
        .AddDevExConfigurationSchemas()
        .AddSitecoreApiClient()
        .AddSingleton<IConfigurationStorage>(new ConfigurationStorage { Settings = new Settings(), CliAssemblyVersion = new Version(5, 2, 113) });
      // Swapping the primary handler of the client's named HttpClient sends all of its traffic to
      // ReplyHandler instead of the network.
      services.AddHttpClient(SitecoreApiClient.HttpClientName).ConfigurePrimaryHttpMessageHandler(() => _handler);
      _services = services.BuildServiceProvider();
    }

    public void Dispose() => _services.Dispose();

    /// <summary>
    /// The host, authority and access token set here produce the request URI and the Bearer header
    /// asserted below.
    /// </summary>
    private EnvironmentConfiguration Environment() => new EnvironmentConfiguration(_services.GetRequiredService<IAuthenticationProviderFactory>())
    {
      Name = "default",
      Host = new Uri("https://cm.local/"),
      Authority = new Uri("https://id.local/"),
      AccessToken = "token"
    };

    private ISitecoreApiClient Client()
    {
      var client = _services.GetRequiredService<ISitecoreApiClient>();
      client.Endpoint = Environment();
      return client;
    }

    [Fact]
    public async Task AGraphQLErrorReply_ThrowsGraphQLExceptionWithTheServersMessage()
    {
      // A reply with null data and one error; that error's message is expected to become the
      // exception message.
      _handler.Body = @"{ ""data"": null, ""errors"": [ { ""message"": ""Cannot query field 'nope'."" } ] }";

      var exception = await Assert.ThrowsAsync<GraphQLException>(() => Client().RunQuery("/sitecore/api/management", new GraphQLRequest { Query = "{ nope }" }));

      Assert.Equal("Cannot query field 'nope'.", exception.Message);
      HttpRequestMessage request = _handler.Requests.Single();
      Assert.Equal(new Uri("https://cm.local/sitecore/api/management"), request.RequestUri);
      Assert.Equal("Bearer token", request.Headers.Authorization.ToString());
      // The header value comes from the configured CliAssemblyVersion 5.2.113.
      Assert.Equal(new[] { "5.2.113" }, request.Headers.GetValues("sitecore-graphql-cli-version"));
      Assert.Equal("{ nope }", (string)JObject.Parse(_handler.RequestBodies.Single())["query"]);
    }

    [Fact]
    public async Task ADataReply_IsConvertedFromTheSelectedToken()
    {
      _handler.Body = @"{ ""data"": { ""validateScopes"": [ { ""scope"": ""env_system_info"", ""supported"": true } ] } }";
      // ScopesApiClient wraps the resolved client, so ValidateScopesAsync goes through the same
      // fake handler.
      var scopes = new ScopesApiClient(_services.GetRequiredService<ISitecoreApiClient>());

      var results = (await scopes.ValidateScopesAsync(Environment(), new List<string> { "env_system_info" })).ToList();

      Assert.Equal("env_system_info", results.Single().Scope);
      Assert.True(results.Single().Supported);
      JObject sent = JObject.Parse(_handler.RequestBodies.Single());
      // The requested scopes are sent as the GraphQL variable 'scopes', a JSON array.
      Assert.Equal("env_system_info", (string)sent["variables"]["scopes"][0]);
    }

    [Fact]
    public async Task AReplyWithoutTheVersionHeader_IsRefusedAsIncompatible()
    {
      _handler.Body = @"{ ""data"": { ""system"": {} } }";
      // Without the echoed version header the client refuses the reply, even though its body holds
      // valid data.
      _handler.EchoVersion = false;

      await Assert.ThrowsAsync<SmsVersionIncompatibleException>(() => Client().RunQuery("/sitecore/api/management", new GraphQLRequest { Query = "{ system { sitecoreInfo } }" }));
    }

    /// <summary>
    /// Answers every request with HTTP 200 and Body as UTF-8 JSON, and adds the version header
    /// unless EchoVersion is false.
    /// </summary>
    private sealed class ReplyHandler : HttpMessageHandler
    {
      public string Body { get; set; }

      public bool EchoVersion { get; set; } = true;

      public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

      public List<string> RequestBodies { get; } = new List<string>();

      protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
      {
        Requests.Add(request);
        // The content is read while the request is handled, so tests can parse the sent JSON after
        // the call returns.
        RequestBodies.Add(await request.Content.ReadAsStringAsync(cancellationToken));
        var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Body, Encoding.UTF8, "application/json") };
        if (EchoVersion)
          response.Headers.Add("sitecore-graphql-cli-version", "5.2.113");
        return response;
      }
    }
  }
}
