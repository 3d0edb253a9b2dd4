// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using GraphQL.Types;

namespace ManagementServer.GraphQl;

public sealed class ItemType : ObjectGraphType<ItemData>
{
    public ItemType()
    {
        Name = "Item";
        Field(x => x.Id);
        Field(x => x.ParentId);
        Field(x => x.Path, nullable: true);
        Field(x => x.Name);
        Field(x => x.TemplateId);
        Field(x => x.SharedFields, typeof(ListGraphType<ItemFieldType>));
        Field(x => x.Languages, typeof(ListGraphType<ItemLanguageType>));
        Field(x => x.Versions, typeof(ListGraphType<ItemVersionType>));
    }
}

public sealed class ItemFieldType : ObjectGraphType<FieldData>
{
    public ItemFieldType()
    {
        Name = "Field";
        Field(x => x.FieldId, nullable: true);
        Field(x => x.NameHint, nullable: true);
        Field(x => x.Value, nullable: true);
        Field(x => x.BlobId, nullable: true);
    }
}

public sealed class ItemLanguageType : ObjectGraphType<LanguageData>
{
    public ItemLanguageType()
    {
        Name = "Language";
        Field(x => x.Language, nullable: true);
        Field(x => x.Fields, typeof(ListGraphType<ItemFieldType>));
    }
}

public sealed class ItemVersionType : ObjectGraphType<VersionData>
{
    public ItemVersionType()
    {
        Name = "Version";
        Field(x => x.Language, nullable: true);
        Field(x => x.VersionNumber);
        Field(x => x.Fields, typeof(ListGraphType<ItemFieldType>));
    }
}

public sealed class ItemInputType : InputObjectGraphType<ItemData>
{
    public ItemInputType()
    {
        Name = "ItemInput";
        Field(x => x.Id);
        Field(x => x.ParentId);
        Field(x => x.Name);
        Field(x => x.TemplateId);
        Field(x => x.SharedFields, typeof(ListGraphType<FieldInputType>));
        Field(x => x.Languages, typeof(ListGraphType<LanguageInputType>));
        Field(x => x.Versions, typeof(ListGraphType<VersionInputType>));
    }
}

public sealed class FieldInputType : InputObjectGraphType<FieldData>
{
    public FieldInputType()
    {
        Name = "FieldInput";
        Field(x => x.FieldId, nullable: true);
        Field(x => x.NameHint, nullable: true);
        Field(x => x.Value, nullable: true);
        Field(x => x.BlobId, nullable: true);
    }
}

public sealed class LanguageInputType : InputObjectGraphType<LanguageData>
{
    public LanguageInputType()
    {
        Name = "LanguageInput";
        Field(x => x.Language, nullable: true);
        Field(x => x.Fields, typeof(ListGraphType<FieldInputType>));
    }
}

public sealed class VersionInputType : InputObjectGraphType<VersionData>
{
    public VersionInputType()
    {
        Name = "VersionInput";
        Field(x => x.Language, nullable: true);
        Field(x => x.VersionNumber, nullable: true);
        Field(x => x.Fields, typeof(ListGraphType<FieldInputType>));
    }
}

public sealed class ChangeFeedType : ObjectGraphType<ChangeFeed>
{
    public ChangeFeedType()
    {
        Name = "ItemChanges";
        Field(x => x.Cursor);
        Field(x => x.Changes, typeof(ListGraphType<ItemChangeType>));
    }
}

public sealed class ItemChangeType : ObjectGraphType<ItemChange>
{
    public ItemChangeType()
    {
        Name = "ItemChange";
        Field(x => x.Database);
        Field(x => x.Id);
        Field(x => x.Path);
    }
}

/// <summary>The result of one change (an item save or recycle, a role command).</summary>
public sealed class OperationResultType : ObjectGraphType<OperationResult>
{
    public OperationResultType()
    {
        Name = "OperationResult";
        Field(x => x.Success);
        Field(x => x.Name, nullable: true);
        Field(x => x.Messages, typeof(ListGraphType<OperationMessageType>));
    }
}

public sealed class OperationMessageType : ObjectGraphType<OperationMessage>
{
    public OperationMessageType()
    {
        Name = "Message";
        Field(x => x.LogLevel).Description("A log level name: Information or Error.");
        Field("eventID", x => x.EventID, typeof(EventIdType));
        Field(x => x.Message);
    }
}

public sealed class EventIdType : ObjectGraphType<EventId>
{
    public EventIdType()
    {
        Name = "EventId";
        Field(x => x.Id);
        Field(x => x.Name, nullable: true);
    }
}
