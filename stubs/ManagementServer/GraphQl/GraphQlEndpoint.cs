// Stand-in for the content management server (its management GraphQL endpoint) used to run the command-line program here.
using System.Net.Http.Headers;
using GraphQL;
using GraphQL.SystemTextJson;
using GraphQL.Transport;
using GraphQL.Types;
using ManagementServer.Identity;

namespace ManagementServer.GraphQl;

/// <summary>
/// POST /sitecore/api/management: a JSON body {"query","variables","operationName"} run by
/// GraphQL.NET; the reply is {"data":…,"errors":[…]}. Only bearer tokens this server issued (and
/// not yet expired) are let in.
/// </summary>
public static class GraphQlEndpoint
{
    public const string Path = "/sitecore/api/management";

    /// <summary>
    /// Registers the schema, every graph type of this assembly (so a new type needs no
    /// registration), the executer and the JSON serializer.
    /// </summary>
    public static IServiceCollection AddManagementGraphQl(this IServiceCollection services)
    {
        foreach (var type in typeof(ManagementSchema).Assembly.GetTypes()
                     .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }
                                 && typeof(IGraphType).IsAssignableFrom(t)))
        {
            services.AddTransient(type);
        }

        services.AddSingleton<ManagementSchema>();
        services.AddSingleton<IDocumentExecuter, DocumentExecuter>();
        services.AddSingleton<IGraphQLTextSerializer, GraphQLSerializer>();
        return services;
    }

    public static void MapManagementGraphQl(this WebApplication app)
    {
        app.MapPost(Path, Execute);
    }

    private static async Task Execute(
        HttpContext context,
        TokenStore tokens,
        ManagementSchema schema,
        IDocumentExecuter executer,
        IGraphQLTextSerializer serializer)
    {
        var response = context.Response;

        if (!AuthenticationHeaderValue.TryParse(context.Request.Headers.Authorization, out var header)
            || !string.Equals(header.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrEmpty(header.Parameter)
            || tokens.FindAccessToken(header.Parameter) == null)
        {
            response.StatusCode = StatusCodes.Status401Unauthorized;
            response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\", error_description=\"The access token is missing, unknown or expired\"";
            await WriteAsync(response, serializer, new ExecutionResult
            {
                Errors = new ExecutionErrors { new ExecutionError("Not authenticated: the access token is missing, unknown or expired.") },
            });
            return;
        }

        GraphQLRequest? request;
        try
        {
            request = await serializer.ReadAsync<GraphQLRequest>(context.Request.Body, context.RequestAborted);
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or FormatException)
        {
            request = null;
        }

        if (request == null || string.IsNullOrWhiteSpace(request.Query))
        {
            response.StatusCode = StatusCodes.Status400BadRequest;
            await WriteAsync(response, serializer, new ExecutionResult
            {
                Errors = new ExecutionErrors { new ExecutionError("The body must be a JSON GraphQL request with a query.") },
            });
            return;
        }

        var result = await executer.ExecuteAsync(options =>
        {
            options.Schema = schema;
            options.Query = request.Query;
            options.Variables = request.Variables;
            options.Extensions = request.Extensions;
            options.OperationName = request.OperationName;
            options.RequestServices = context.RequestServices;
            options.CancellationToken = context.RequestAborted;
            // A resolver's exception message goes back to the client as the error message.
            options.UnhandledExceptionDelegate = unhandled =>
            {
                unhandled.ErrorMessage = unhandled.OriginalException.Message;
                return Task.CompletedTask;
            };
        });

        await WriteAsync(response, serializer, result);
    }

    private static async Task WriteAsync(HttpResponse response, IGraphQLTextSerializer serializer, ExecutionResult result)
    {
        response.ContentType = "application/json; charset=utf-8";
        await serializer.WriteAsync(response.Body, result, response.HttpContext.RequestAborted);
    }
}
