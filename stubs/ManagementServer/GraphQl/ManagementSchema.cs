// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

/// <summary>
/// The schema served at /sitecore/api/management. Add query fields to <see cref="QueryType"/> and
/// mutation fields to <see cref="MutationType"/>; each resolves against <see cref="State"/>.
/// </summary>
public sealed class ManagementSchema : Schema
{
    public ManagementSchema(IServiceProvider services, QueryType query, MutationType mutation) : base(services)
    {
        Query = query;
        // GraphQL rejects an object type without fields, so the mutation root is left out until it has one.
        if (mutation.Fields.Count > 0)
        {
            Mutation = mutation;
        }
    }
}
