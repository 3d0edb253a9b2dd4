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

        Field<ListGraphType<ItemType>>("itemTree")
            .Description("The item at a path and, by scope (SingleItem, ItemAndChildren, ItemAndDescendants, DescendantsOnly), items below it; parents first.")
            .Argument<NonNullGraphType<StringGraphType>>("database")
            .Argument<NonNullGraphType<StringGraphType>>("path")
            .Argument<NonNullGraphType<StringGraphType>>("scope")
            .Resolve(context => state.ItemTree(context.GetArgument<string>("database"), context.GetArgument<string>("path"), context.GetArgument<string>("scope")));

        Field<ChangeFeedType>("itemChanges")
            .Description("Item changes numbered above since, and the number of the last change.")
            .Argument<NonNullGraphType<IntGraphType>>("since")
            .Resolve(context => state.ItemChanges(context.GetArgument<int>("since")));

        Field<ListGraphType<RoleType>>("roles")
            .Description("Roles matching any of the predicates (all roles when none are given).")
            .Argument<ListGraphType<PredicateGraphType>>("predicates")
            .Resolve(context => state.Roles(context.GetArgument<List<RolePredicate>?>("predicates")));

        Field<PublishingStatusType>("publishingStatus")
            .Argument<StringGraphType>("id")
            .Resolve(context => state.PublishingStatus(context.GetArgument<string?>("id")));

        Field<ListGraphType<StringGraphType>>("listOfTargets")
            .Description("Publishing target names; the first is used when a publish names none.")
            .Resolve(_ => state.PublishingTargets());

        Field<ListGraphType<IndexType>>("indexes")
            .Description("The search indexes, those over the database when given.")
            .Argument<StringGraphType>("database")
            .Resolve(context => state.Indexes(context.GetArgument<string?>("database")));
    }
}
