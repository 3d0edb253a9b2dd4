// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

public sealed class SystemInfoType : ObjectGraphType<SystemInfo>
{
    public SystemInfoType()
    {
        Name = "SystemInfo";
        Field(x => x.SitecoreInfo, nullable: true).Description("Version of the content management instance.");
        Field<ModuleInfoType>("managementServices")
            .Description("Name and version of the management services.")
            .Resolve(context => context.Source.ManagementServices);
    }
}

public sealed class ModuleInfoType : ObjectGraphType<ModuleInfo>
{
    public ModuleInfoType()
    {
        Name = "ModuleInfo";
        Field(x => x.Name, nullable: true);
        Field(x => x.Version, nullable: true);
    }
}

public sealed class ScopeValidationType : ObjectGraphType<ScopeValidation>
{
    public ScopeValidationType()
    {
        Name = "ScopeValidation";
        Field(x => x.Scope, nullable: true);
        Field(x => x.Supported);
    }
}
