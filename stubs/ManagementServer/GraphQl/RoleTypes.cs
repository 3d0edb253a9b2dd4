// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

public sealed class RoleType : ObjectGraphType<RoleData>
{
    public RoleType()
    {
        Name = "Role";
        Field(x => x.RoleName);
        Field(x => x.MemberOfRoles, typeof(ListGraphType<StringGraphType>));
        Field(x => x.SerializedItemId, nullable: true);
    }
}

/// <summary>Selects roles: the domain ignoring case, and a regex for the name after the backslash.</summary>
public sealed class PredicateGraphType : InputObjectGraphType<RolePredicate>
{
    public PredicateGraphType()
    {
        Name = "PredicateGraphType";
        Field(x => x.Domain, nullable: true);
        Field(x => x.Pattern, nullable: true);
    }
}

public sealed class RoleDataInputType : InputObjectGraphType<RoleData>
{
    public RoleDataInputType()
    {
        Name = "RoleDataInput";
        Field(x => x.RoleName, nullable: true);
        Field(x => x.MemberOfRoles, typeof(ListGraphType<StringGraphType>));
        Field(x => x.SerializedItemId, nullable: true);
    }
}

public sealed class RoleCommandGraphType : InputObjectGraphType<RoleCommand>
{
    public RoleCommandGraphType()
    {
        Name = "RoleCommandGraphType";
        Field(x => x.RoleData, typeof(RoleDataInputType));
        Field(x => x.ParentRoleData, typeof(RoleDataInputType));
        Field(x => x.RoleCommandType, typeof(NonNullGraphType<RoleCommandTypeEnum>));
    }
}

public sealed class RoleCommandTypeEnum : EnumerationGraphType
{
    public RoleCommandTypeEnum()
    {
        Name = "RoleCommandType";
        foreach (var name in new[] { "CreateRole", "UpdateRole", "RemoveRole", "AssignRole", "UnassignRole" })
        {
            Add(name, name);
        }
    }
}
