/*
 * Checks the two processors that guard the version match between the CLI and the server. The
 * request processor sets headers on an HttpClient telling the server whether to compare versions
 * and, if so, which CLI version is calling. The response processor looks at a completed response
 * and throws when comparison is on and a successful reply lacks the server's version header.
 * Storage builds the configuration with the comparison setting and a fixed CLI version, whose text
 * the headers and the error message are expected to carry.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl.Exceptions;
using Sitecore.DevEx.Core.Client.GraphQl.Processors;
using Xunit;

namespace Sitecore.DevEx.Configuration.Tests
{
  public class CliVersionGuardTests
  {
    /// <summary>
    /// Version(5, 2, 113) has three parts, so its text is "5.2.113", the value the request header
    /// and error message must show.
    /// </summary>
    private static ConfigurationStorage Storage(bool comparisonEnabled) => new ConfigurationStorage
    {
      Settings = new Settings { VersionComparisonEnabled = comparisonEnabled },
      CliAssemblyVersion = new Version(5, 2, 113)
    };

    /// <summary>
    /// Builds a reply with the given status, optionally carrying the version header a compatible
    /// server sends.
    /// </summary>
    private static HttpResponseMessage Reply(HttpStatusCode status, bool withVersionHeader)
    {
      var response = new HttpResponseMessage(status);
      if (withVersionHeader)
        response.Headers.Add("sitecore-graphql-cli-version", "5.2.113");
      return response;
    }

    [Fact]
    public void Request_WithComparisonEnabled_SendsTheCliVersion()
    {
      var client = new HttpClient();

      new CliVersionRequestGuardProcessor(Storage(true), NullLogger<CliVersionRequestGuardProcessor>.Instance).Process(client);

      // The setting is sent as the bool's text, "True" or "False".
      Assert.Equal(new[] { "True" }, client.DefaultRequestHeaders.GetValues("sitecore-graphql-version-comparing-enabled"));
      Assert.Equal(new[] { "5.2.113" }, client.DefaultRequestHeaders.GetValues("sitecore-graphql-cli-version"));
    }

    [Fact]
    public void Request_WithComparisonDisabled_SaysSoAndSendsNoVersion()
    {
      var client = new HttpClient();

      new CliVersionRequestGuardProcessor(Storage(false), NullLogger<CliVersionRequestGuardProcessor>.Instance).Process(client);

      Assert.Equal(new[] { "False" }, client.DefaultRequestHeaders.GetValues("sitecore-graphql-version-comparing-enabled"));
      // With comparison off, the flag is still sent as "False" but the CLI version is left out.
      Assert.False(client.DefaultRequestHeaders.Contains("sitecore-graphql-cli-version"));
    }

    [Fact]
    public void Response_WithComparisonEnabled_RequiresTheVersionHeaderOnSuccess()
    {
      var guard = new CliVersionResponseGuardProcessor(Storage(true), NullLogger<CliVersionResponseGuardProcessor>.Instance);

      // A success reply without the header fails, and the exception message names the CLI version.
      var exception = Assert.Throws<SmsVersionIncompatibleException>(() => guard.Process(Task.FromResult(Reply(HttpStatusCode.OK, false))));
      Assert.Contains("5.2.113", exception.Message);
      guard.Process(Task.FromResult(Reply(HttpStatusCode.OK, true)));
      // A failed reply without the header passes, so the header is only required on success.
      guard.Process(Task.FromResult(Reply(HttpStatusCode.InternalServerError, false)));
    }

    [Fact]
    public void Response_WithComparisonDisabled_LetsEverythingThrough()
    {
      var guard = new CliVersionResponseGuardProcessor(Storage(false), NullLogger<CliVersionResponseGuardProcessor>.Instance);

      // With comparison off, a success reply without the header passes.
      guard.Process(Task.FromResult(Reply(HttpStatusCode.OK, false)));
    }
  }
}
