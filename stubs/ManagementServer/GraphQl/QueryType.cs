// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL;
using GraphQL.Types;

namespace ManagementServer.GraphQl;

/// <summary>The query root. Each field reads the in-memory <see cref="State"/>.</summary>
public sealed class QueryType : ObjectGraphType
{
    public QueryType(State state)
    {
        Name = "Query";

        // query { system { sitecoreInfo managementServices { name version } } }
        Field<SystemInfoType>("system")
            .Description("Version information of the instance and of its management services.")
            .Resolve(_ => state.System);

        // query ($scopes: [String]) { validateScopes(scopes: $scopes) { scope supported } }
        Field<ListGraphType<ScopeValidationType>>("validateScopes")
            .Description("One entry per requested scope, telling whether this server supports it.")
            .Argument<ListGraphType<StringGraphType>>("scopes")
            .Resolve(context => (context.GetArgument<List<string?>>("scopes") ?? new List<string?>())
                .Select(scope => new ScopeValidation(scope, state.IsScopeSupported(scope)))
                .ToList());
    }
}
