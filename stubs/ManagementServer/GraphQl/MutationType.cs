// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

/// <summary>
/// The mutation root. It has no fields yet; <see cref="ManagementSchema"/> adds it to the schema
/// as soon as one is declared here. Take <see cref="State"/> as a constructor parameter, as
/// <see cref="QueryType"/> does, to change the in-memory data.
/// </summary>
public sealed class MutationType : ObjectGraphType
{
    public MutationType()
    {
        Name = "Mutation";
    }
}
