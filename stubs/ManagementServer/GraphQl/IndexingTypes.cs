// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

public sealed class IndexType : ObjectGraphType<IndexData>
{
    public IndexType()
    {
        Name = "Index";
        Field(x => x.Name);
        Field(x => x.Database);
        Field(x => x.State).Description("NotBuilt or Built.");
        Field(x => x.ItemCount).Description("Items of the database at the last rebuild.");
        Field(x => x.SchemaPopulated);
    }
}
