// Stand-in for the content management server (identity server, management GraphQL endpoint and telemetry endpoint) used to run the command-line program here.
using System.Collections.Concurrent;

namespace ManagementServer;

/// <summary>
/// The stand-in's in-memory data, which the GraphQL schema reads and changes. Seeded from settings
/// at start; nothing is persisted. Later data (content tree, roles, users, publishing, indexing)
/// belongs here too. Lock on <see cref="Sync"/> when reading and changing more than one value.
/// </summary>
public sealed class State
{
    public State(ServerSettings settings)
    {
        System = new SystemInfo
        {
            SitecoreInfo = settings.System.SitecoreInfo,
            ManagementServices = new ModuleInfo
            {
                Name = settings.System.ManagementServices.Name,
                Version = settings.System.ManagementServices.Version,
            },
        };
        SupportedScopes = new HashSet<string>(settings.System.SupportedScopes, StringComparer.Ordinal);
    }

    public object Sync { get; } = new();

    public SystemInfo System { get; }

    public HashSet<string> SupportedScopes { get; }

    /// <summary>Browser ids handed out by the telemetry endpoint.</summary>
    public ConcurrentDictionary<string, DateTimeOffset> BrowserIds { get; } = new();

    /// <summary>Every telemetry event received, in arrival order.</summary>
    public ConcurrentQueue<TelemetryEvent> TelemetryEvents { get; } = new();

    public bool IsScopeSupported(string? scope)
    {
        lock (Sync)
        {
            return scope != null && SupportedScopes.Contains(scope);
        }
    }
}

public sealed class SystemInfo
{
    public string? SitecoreInfo { get; set; }

    public ModuleInfo ManagementServices { get; set; } = new();
}

public sealed class ModuleInfo
{
    public string? Name { get; set; }

    public string? Version { get; set; }
}

public sealed record ScopeValidation(string? Scope, bool Supported);

public sealed record TelemetryEvent(DateTimeOffset Received, string ClientKey, string Message, string? Type, string? BrowserId);
