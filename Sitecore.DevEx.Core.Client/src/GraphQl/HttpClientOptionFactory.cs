using System;
using System.Net.Http;
using GraphQL.Client.Http;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Core.Client.GraphQl
{
  public static class HttpClientOptionFactory
  {
    /// <summary>
    /// Options that send through <paramref name="httpClient"/> to the service path under the
    /// environment's host (a path the host URL carries is kept).
    /// </summary>
    public static GraphQLHttpClientOptions Create(EnvironmentConfiguration endpoint, HttpClient httpClient, string servicePath)
    {
      if (endpoint.Host == null)
        throw new InvalidOperationException($"Environment {endpoint.Name} has no host.");
      return new GraphQLHttpClientOptions
      {
        EndPoint = new Uri(endpoint.Host.ToString().TrimEnd('/') + "/" + servicePath.TrimStart('/')),
        HttpClient = httpClient
      };
    }
  }
}
