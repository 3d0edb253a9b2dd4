// Stand-in for the content management server (identity server, management GraphQL endpoint and telemetry endpoint) used to run the command-line program here.
namespace ManagementServer;

/// <summary>
/// The "ManagementServer" section of appsettings.json (any key can be overridden on the command
/// line, e.g. <c>--ManagementServer:Identity:AccessTokenLifetime=60</c>).
/// </summary>
public sealed class ServerSettings
{
    public const string SectionName = "ManagementServer";

    public IdentitySettings Identity { get; set; } = new();

    public SystemSettings System { get; set; } = new();

    public TelemetrySettings Telemetry { get; set; } = new();

    public ContentSettings Content { get; set; } = new();

    /// <summary>Roles the server holds at start.</summary>
    public List<RoleSettings> Roles { get; set; } = new();
}

public sealed class ContentSettings
{
    /// <summary>Each database starts with these items; a parent comes before its children.</summary>
    public List<string> Databases { get; set; } = new();

    public List<RootItemSettings> RootItems { get; set; } = new();

    /// <summary>Database that publishing copies from.</summary>
    public string SourceDatabase { get; set; } = "master";

    /// <summary>The first is the target of a publish that names none.</summary>
    public List<PublishingTargetSettings> PublishingTargets { get; set; } = new();

    /// <summary>Search indexes, each over one database; none is built at start.</summary>
    public List<IndexSettings> Indexes { get; set; } = new();
}

public sealed class IndexSettings
{
    public string Name { get; set; } = "";

    public string Database { get; set; } = "";
}

public sealed class PublishingTargetSettings
{
    public string Name { get; set; } = "";

    /// <summary>The database the target writes to.</summary>
    public string Database { get; set; } = "";
}

public sealed class RootItemSettings
{
    /// <summary>Full path, e.g. /sitecore/content; its parent is the item at the path above it.</summary>
    public string Path { get; set; } = "";

    public Guid Id { get; set; }

    public Guid TemplateId { get; set; }
}

public sealed class RoleSettings
{
    public string RoleName { get; set; } = "";

    public List<string> MemberOfRoles { get; set; } = new();
}

public sealed class IdentitySettings
{
    /// <summary>Seconds an access token is valid; sent as <c>expires_in</c>.</summary>
    public int AccessTokenLifetime { get; set; } = 3600;

    /// <summary>Seconds a refresh token is valid.</summary>
    public int RefreshTokenLifetime { get; set; } = 2592000;

    /// <summary>Seconds a device code is valid.</summary>
    public int DeviceCodeLifetime { get; set; } = 300;

    /// <summary>
    /// Seconds the client waits between token polls. The stand-in answers the first poll of each
    /// device code with <c>authorization_pending</c> and approves it, so the second poll gets tokens.
    /// </summary>
    public int DevicePollInterval { get; set; } = 1;

    public List<ClientSettings> Clients { get; set; } = new();
}

public sealed class ClientSettings
{
    public string ClientId { get; set; } = "";

    /// <summary>Null or empty for a public client (the device login), which sends no secret.</summary>
    public string? ClientSecret { get; set; }

    /// <summary>Grant types this client may use; empty means all of them.</summary>
    public List<string> AllowedGrantTypes { get; set; } = new();
}

public sealed class SystemSettings
{
    public string SitecoreInfo { get; set; } = "";

    public ModuleInfo ManagementServices { get; set; } = new();

    /// <summary>Scopes that <c>validateScopes</c> reports as supported.</summary>
    public List<string> SupportedScopes { get; set; } = new();
}

public sealed class TelemetrySettings
{
    /// <summary>The <c>client_key</c> telemetry requests must carry; empty accepts any key.</summary>
    public string ClientKey { get; set; } = "";
}
