/*
 * Copies the error flag, exception, error text and token endpoint from a discovery response. The
 * parameterless constructor leaves all four at their defaults.
 */
using System;
using IdentityModel.Client;

namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public class DiscoveryResult
  {
    public bool IsError { get; set; }

    public Exception Exception { get; set; }

    public string TokenEndpoint { get; set; }

    public string Error { get; set; }

    public DiscoveryResult()
    {
    }

    /// <summary>
    /// A null response throws NullReferenceException on the first property read.
    /// </summary>
    public DiscoveryResult(DiscoveryDocumentResponse discoveryResponse)
    {
      this.IsError = discoveryResponse.IsError;
      this.Exception = discoveryResponse.Exception;
      this.TokenEndpoint = discoveryResponse.TokenEndpoint;
      this.Error = discoveryResponse.Error;
    }
  }
}
