// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

public sealed class PublishingStatusType : ObjectGraphType<PublishJob>
{
    public PublishingStatusType()
    {
        Name = "PublishingStatus";
        Field(x => x.Id);
        Field(x => x.ProcessedCount).Description("Items copied to or removed from the target.");
        Field(x => x.StateCode).Description("0 NotFound, 10 Failed, 20 Running, 30 Completed.");
        Field(x => x.StateName);
    }
}
