/*
 * Adds or updates an environment entry that points at a reference environment in the endpoints
 * configuration. ConnectToEnvironment validates the options and reads all endpoint entries for
 * options.Config. It then checks the reference rules, creates or patches the named entry, and
 * writes the whole dictionary back. It returns true only when an existing entry was updated.
 */
using System;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Client.Services
{
  public class ReferenceEnvironmentService : IReferenceEnvironmentService
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly IAuthenticationProviderFactory _factory;

    public ReferenceEnvironmentService(
      IRootConfigurationManager rootConfigurationManager,
      IAuthenticationProviderFactory factory)
    {
      _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      // Unlike the configuration manager, the factory is not null-checked; it is only handed to
      // new EnvironmentConfiguration instances.
      _factory = factory;
    }

    public async Task<bool> ConnectToEnvironment(ConnectTaskOptions options)
    {
      options.Validate();

      bool isUpdated = false;
      IDictionary<string, EnvironmentConfiguration> configuration =
        await _rootConfigurationManager.ReadEndpointsConfiguration(options.Config);

      // Three rules run before any change: the reference must differ from the target, must exist,
      // and must not itself reference another environment, so a reference is never more than one
      // level deep.
      if (options.Ref == options.EnvironmentName)
      {
        throw new InvalidConfigurationException($"Reference environment name '{options.Ref}' must be not the same as environment name '{options.EnvironmentName}'");
      }

      if (!configuration.TryGetValue(options.Ref, out var refEnvironment))
      {
        throw new InvalidConfigurationException($"Reference environment configuration '{options.Ref}' doesn't exist");
      }

      if (refEnvironment.HasReferencedEnvironment)
      {
        throw new InvalidConfigurationException("You can't reference to environment that has referenced environment");
      }

      if (!configuration.TryGetValue(options.EnvironmentName, out EnvironmentConfiguration environment))
      {
        // A new entry gets AllowWrite false unless the option is given.
        environment = new EnvironmentConfiguration(_factory)
        {
          Name = options.EnvironmentName,
          Host = options.Cm,
          ReferenceEnvironment = options.Ref,
          AllowWrite = options.AllowWrite ?? false
        };

        configuration.Add(options.EnvironmentName, environment);
      }
      else
      {
        // Null options keep the stored values, so only supplied fields change; for example,
        // passing only Ref leaves Host and AllowWrite as they were.
        environment.Host = options.Cm ?? environment.Host;
        environment.ReferenceEnvironment = options.Ref ?? environment.ReferenceEnvironment;
        environment.AllowWrite = options.AllowWrite.HasValue ? options.AllowWrite.Value : environment.AllowWrite;

        isUpdated = true;
      }

      await _rootConfigurationManager.SaveEndpointConfiguration(configuration, options.Config).ConfigureAwait(false);

      return isUpdated;
    }
  }
}
