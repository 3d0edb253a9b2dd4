// Stand-in for the content management server (identity server, management GraphQL endpoint and telemetry endpoint) used to run the command-line program here.
// Start: dotnet run --project stubs/ManagementServer -- --urls http://127.0.0.1:PORT
using System.Diagnostics;
using ManagementServer;
using ManagementServer.GraphQl;
using ManagementServer.Identity;
using ManagementServer.Telemetry;
using Microsoft.Extensions.Options;

// appsettings.json is read from beside the built program, so it is found whatever the current folder.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });

builder.Services.Configure<ServerSettings>(builder.Configuration.GetSection(ServerSettings.SectionName));
builder.Services.AddSingleton(services => new State(services.GetRequiredService<IOptions<ServerSettings>>().Value));
builder.Services.AddSingleton<TokenStore>();
builder.Services.AddManagementGraphQl();

var app = builder.Build();

const string CliVersionHeader = "sitecore-graphql-cli-version";
var requestLog = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ManagementServer.Requests");

app.Use(async (context, next) =>
{
    // Every reply echoes the CLI version header of its request, which the client's version guard requires.
    if (context.Request.Headers.TryGetValue(CliVersionHeader, out var cliVersion))
    {
        context.Response.OnStarting(() =>
        {
            context.Response.Headers[CliVersionHeader] = cliVersion;
            return Task.CompletedTask;
        });
    }

    var watch = Stopwatch.StartNew();
    try
    {
        await next(context);
    }
    finally
    {
        var request = context.Request;
        requestLog.LogInformation("{method} {path}{query} -> {status} ({elapsed} ms)",
            request.Method, request.PathBase + request.Path, request.QueryString, context.Response.StatusCode, watch.ElapsedMilliseconds);
    }
});

app.MapIdentityEndpoints();
app.MapManagementGraphQl();
app.MapTelemetryEndpoints();

app.Run();
