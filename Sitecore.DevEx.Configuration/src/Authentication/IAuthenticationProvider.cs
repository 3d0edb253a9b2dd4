/*
 * Login signs in, and MakeAuthenticatedRequest runs a request delegate on the given HttpClient and
 * returns its response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration.Authentication
{
  public interface IAuthenticationProvider
  {
    Task<HttpResponseMessage> MakeAuthenticatedRequest(HttpClient client, Func<HttpClient, Task<HttpResponseMessage>> requestAction);

    Task Login();
  }
}
