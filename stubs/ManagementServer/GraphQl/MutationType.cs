// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL;
using GraphQL.Types;

namespace ManagementServer.GraphQl;

/// <summary>The mutation root. Each field changes the in-memory <see cref="State"/>.</summary>
public sealed class MutationType : ObjectGraphType
{
    public MutationType(State state)
    {
        Name = "Mutation";

        Field<OperationResultType>("saveItem")
            .Description("Creates the item or replaces the one with its id, fields and all.")
            .Argument<NonNullGraphType<StringGraphType>>("database")
            .Argument<NonNullGraphType<ItemInputType>>("item")
            .Resolve(context => state.SaveItem(context.GetArgument<string>("database"), context.GetArgument<ItemData>("item")));

        Field<OperationResultType>("recycleItem")
            .Description("Removes the item with its descendants.")
            .Argument<NonNullGraphType<StringGraphType>>("database")
            .Argument<NonNullGraphType<StringGraphType>>("id")
            .Resolve(context => state.RecycleItem(context.GetArgument<string>("database"), context.GetArgument<string>("id")));

        Field<ListGraphType<OperationResultType>>("pushCommands")
            .Description("Runs role commands in order, one result each.")
            .Argument<ListGraphType<RoleCommandGraphType>>("commands")
            .Resolve(context => state.PushRoleCommands(context.GetArgument<List<RoleCommand>?>("commands") ?? new()));

        // Languages, republish and related are taken but not used: a publish copies whole items.
        Field<PublishingStatusType>("publish")
            .Description("Publishes the items with itemIds, else the item at path (every root when none) with its descendants.")
            .Argument<StringGraphType>("path")
            .Argument<ListGraphType<StringGraphType>>("languages")
            .Argument<ListGraphType<StringGraphType>>("itemIds")
            .Argument<BooleanGraphType>("republish")
            .Argument<StringGraphType>("target")
            .Resolve(context => state.Publish(context.GetArgument<string?>("path"), context.GetArgument<List<string>?>("itemIds"), context.GetArgument<string?>("target"), true));

        Field<PublishingStatusType>("singleItemPublish")
            .Description("Publishes the item at path (every root when none), with its descendants when subItems is true.")
            .Argument<StringGraphType>("path")
            .Argument<ListGraphType<StringGraphType>>("languages")
            .Argument<BooleanGraphType>("republish")
            .Argument<StringGraphType>("target")
            .Argument<BooleanGraphType>("related")
            .Argument<BooleanGraphType>("subItems")
            .Resolve(context => state.Publish(context.GetArgument<string?>("path"), null, context.GetArgument<string?>("target"), context.GetArgument<bool>("subItems")));

        Field<ListGraphType<IndexType>>("populateManagedSchema")
            .Description("Populates the managed schema of the named indexes.")
            .Argument<NonNullGraphType<ListGraphType<StringGraphType>>>("names")
            .Resolve(context => state.UpdateIndexes(context.GetArgument<List<string>>("names"), false));

        Field<ListGraphType<IndexType>>("rebuildIndexes")
            .Description("Rebuilds the named indexes from their databases' items.")
            .Argument<NonNullGraphType<ListGraphType<StringGraphType>>>("names")
            .Resolve(context => state.UpdateIndexes(context.GetArgument<List<string>>("names"), true));
    }
}
