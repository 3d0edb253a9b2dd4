/*
 * Moves users between the module files, the server and sync commands. UserDataSourceFactory builds
 * either a UserDataStore, which talks to the management GraphQL endpoint through its own API
 * client, or a FilesystemUserDataStore, which reads the YAML user files of the modules through a
 * formatter. Both stores filter users with the same IUserPredicateConfiguration. SyncAsync reads
 * the server users through the predicate, compares them with the file users by user name and
 * queues Add, Update and Remove commands. CommitSynchronizationAsync then sends that queue in one
 * mutation; building the queue sends nothing, so the two calls must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Sc.Execution;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;
using Sitecore.DevEx.Serialization.Users.Client.Models;
using Sitecore.DevEx.Serialization.Users.Client.Models.Interfaces;

namespace Sitecore.DevEx.Serialization.Users.Client.DataSources
{
    public class UserSerializationFormatterFactory
    {
        /// <summary>
        /// Returns a new YAML formatter on each call; the formatter has no fields, so stores never
        /// share state through it.
        /// </summary>
        public IUserSerializationFormatter Create() => new YamlUserSerializationFormatter();
    }

    /// <summary>
    /// Builds the user stores: one backed by the server's management endpoint, one by the user files of the modules.
    /// </summary>
    public class UserDataSourceFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Invoked on each CreateUserDataStore call rather than once here, and the client it
        /// returns gets its Endpoint set there.
        /// </summary>
        private readonly Func<ISitecoreApiClient> _apiClientFactory;
        private readonly EnvironmentConfiguration _endpointConfiguration;
        private readonly UserSerializationFormatterFactory _formatterFactory;

        public UserDataSourceFactory(ILoggerFactory loggerFactory, Func<ISitecoreApiClient> apiClientFactory, EnvironmentConfiguration endpointConfiguration, UserSerializationFormatterFactory formatterFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _apiClientFactory = apiClientFactory;
            _endpointConfiguration = endpointConfiguration;
            _formatterFactory = formatterFactory ?? throw new ArgumentNullException(nameof(formatterFactory));
        }

        public UserDataStore CreateUserDataStore()
        {
            var apiClient = _apiClientFactory.Invoke();
            // The endpoint is set before the store is built, so every query and mutation the store
            // sends goes to this environment.
            apiClient.Endpoint = _endpointConfiguration;
            return new UserDataStore(apiClient, _loggerFactory.CreateLogger<UserDataStore>());
        }

        /// <summary>
        /// The formatter's FileExtension decides which files under each module's _users folder are
        /// read.
        /// </summary>
        public FilesystemUserDataStore CreateFilesystemUserDataStore(RootConfiguration rootConfiguration, IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations)
            => new FilesystemUserDataStore(rootConfiguration, moduleConfigurations, _formatterFactory.Create());
    }

    /// <summary>
    /// The user files of the modules: &lt;module folder&gt;/&lt;serialization path&gt;/_users/&lt;domain&gt;/&lt;name&gt;.yml.
    /// </summary>
    public class FilesystemUserDataStore
    {
        private readonly RootConfiguration _rootConfiguration;
        private readonly IReadOnlyList<SerializationModuleConfiguration> _moduleConfigurations;
        private readonly IUserSerializationFormatter _formatter;

        public FilesystemUserDataStore(RootConfiguration rootConfiguration, IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations, IUserSerializationFormatter formatter)
        {
            _rootConfiguration = rootConfiguration ?? throw new ArgumentNullException(nameof(rootConfiguration));
            _moduleConfigurations = moduleConfigurations ?? throw new ArgumentNullException(nameof(moduleConfigurations));
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
        }

        /// <summary>
        /// Reads the user files of every module and keeps those the predicate includes; a file that
        /// fails to parse throws and ends the whole read, and no users are returned.
        /// </summary>
        public async Task<IEnumerable<IUserData>> GetAllByPredicate(IUserPredicateConfiguration userPredicate, CancellationToken cancellationToken)
        {
            var users = new List<IUserData>();
            // Each module's folder is the directory of its SourceIdentifier, then the root's
            // relative serialization path, then _users; for example a SourceIdentifier
            // C:\src\A\x.json with relative path items gives C:\src\A\items\_users.
            var folders = _moduleConfigurations.Select(m => Path.Combine(Path.GetDirectoryName(m.SourceIdentifier),
                _rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath, "_users"));
            // Distinct drops a folder repeated by modules that share a directory, so no file is
            // read twice; it compares path strings exactly. Folders that do not exist are skipped
            // rather than failing.
            foreach (var folder in folders.Distinct().Where(Directory.Exists))
            {
                // AllDirectories reaches the domain subfolders, so _users\sitecore\admin.yml is
                // found; the pattern is * plus the extension, for example *.yml.
                foreach (var path in Directory.GetFiles(folder, "*" + _formatter.FileExtension, SearchOption.AllDirectories))
                {
                    // Checked once per file, before it is opened, so a cancel never leaves a
                    // stream open or a user half read.
                    cancellationToken.ThrowIfCancellationRequested();
                    using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // The formatter throws when the file holds no user name, so Includes never
                    // gets a null UserName from this path.
                    var user = await _formatter.ReadSerializedUser(stream, path);
                    // Example: sitecore\admin passes a predicate with domain Sitecore and pattern
                    // ^admin$, since the domain compare and the regex both ignore case.
                    if (userPredicate.Includes(user))
                    {
                        users.Add(user);
                    }
                }
            }

            return users;
        }
    }

    /// <summary>
    /// Reads users over the management GraphQL endpoint and turns differences with source users into commands.
    /// </summary>
    public class UserDataStore
    {
        /// <summary>
        /// A server user comes back with only these fields: user name, comment, email, approval,
        /// roles and profile properties.
        /// </summary>
        private const string _usersQuery = @"
query($predicates:[PredicateGraphType]){
    users(predicates:$predicates)
    {
        userName,
        comment,
        email,
        isApproved,
        roles,
        profileProperties{ name, content }
    }
}";

        /// <summary>
        /// Each result names a command and carries its success flag and log messages, which
        /// CommitSynchronizationAsync relays.
        /// </summary>
        private const string _userMutation = @"
mutation($commands: [UserCommandGraphType]) {
  pushUserCommands(commands: $commands) {
    success,
    name,
    messages{
      logLevel,
      eventID{ id, name },
      message
    }
  }
}";

        private readonly ISitecoreApiClient _apiClient;
        private readonly ILogger _logger;

        public UserDataStore(ISitecoreApiClient apiClient, ILogger<UserDataStore> logger)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<IEnumerable<IUserData>> GetAllByPredicate(IUserPredicateConfiguration userPredicate, CancellationToken cancellationToken)
        {
            var sw = Stopwatch.StartNew();
            var payload = new GraphQL.Common.Request.GraphQLRequest
            {
                Query = _usersQuery,
                Variables = new Dictionary<string, object> { { "predicates", userPredicate.Predicates } },
            };

            // The server applies the predicates itself; a null answer becomes an empty list, so
            // the count and the callers never see null.
            var users = await _apiClient.RunQuery<List<SerializedUserData>>("/sitecore/api/management", payload, "users", cancellationToken) ?? new List<SerializedUserData>();
            _logger.LogTrace($"Users: Loaded by predicate in {sw.ElapsedMilliseconds}ms ({users.Count} users).");
            return users;
        }

        /// <summary>
        /// Builds the commands that make the server match the source users; it sends nothing. Users the predicate
        /// includes that the source lacks are removed only when the predicate removes orphans.
        /// </summary>
        public async Task<Queue<IUserCommand>> SyncAsync(IEnumerable<IUserData> sourceUsers, SerializationModuleConfiguration moduleConfiguration, IUserPredicateConfiguration userPredicate)
        {
            // Read with no cancellation; the server users are those the predicate's domains and
            // patterns select.
            var destinationUsers = (await GetAllByPredicate(userPredicate, CancellationToken.None)).ToList();
            var users = sourceUsers.ToList();
            var results = new Queue<IUserCommand>();

            foreach (var user in users)
            {
                // User names match ignoring case, so a source sitecore\Admin updates a server
                // sitecore\admin rather than adding a second user.
                var existing = destinationUsers.FirstOrDefault(u => u.UserName.Equals(user.UserName, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    results.Enqueue(new UserCommand { UserData = user, UserCommandType = UserCommandType.Add });
                }
                else if (!existing.Equals(user))
                {
                    // An existing user is updated only when Equals reports a difference; an equal
                    // user yields no command.
                    results.Enqueue(new UserCommand { UserData = user, UserCommandType = UserCommandType.Update });
                }
            }

            // Example: source a, b and server A, c give Update a when they differ, Add b, and
            // Remove c only when orphans are removed; removals come after all adds and updates in
            // the queue.
            if (userPredicate.RemoveOrphans)
            {
                // Includes filters the server users again on the client, so a user outside every
                // predicate's domain and pattern is never removed even if the server returned it.
                foreach (var orphan in destinationUsers.Where(d => userPredicate.Includes(d) && !users.Any(u => u.UserName.Equals(d.UserName, StringComparison.OrdinalIgnoreCase))))
                {
                    results.Enqueue(new UserCommand { UserData = orphan, UserCommandType = UserCommandType.Remove });
                }
            }

            return results;
        }

        /// <summary>
        /// Sends the queued commands in one request and returns how many were sent; a failed command throws after its
        /// messages are logged.
        /// </summary>
        public async Task<int> CommitSynchronizationAsync(Queue<IUserCommand> users, string identifier)
        {
            // An empty queue returns 0 without calling the server.
            if (users.Count == 0)
            {
                return 0;
            }

            // Each command is sent as an object with just UserData and UserCommandType, in queue
            // order; nothing is dequeued, so the caller still holds every command.
            var payload = new GraphQL.Common.Request.GraphQLRequest
            {
                Query = _userMutation,
                Variables = new Dictionary<string, object> { { "commands", users.Select(u => new { u.UserData, u.UserCommandType }).ToList() } },
            };

            // One request carries the whole queue; a null result is treated as no results.
            var results = await _apiClient.RunQuery<IList<OperationResult>>("/sitecore/api/management", payload, "pushUserCommands", CancellationToken.None);
            foreach (var result in results ?? new List<OperationResult>())
            {
                // The messages of each result are logged inside a scope named after that result.
                using (_logger.BeginScope(result.Name))
                {
                    foreach (var message in result.Messages)
                    {
                        _logger.LogConsole(message.LogLevel, message.Message);
                    }
                }

                // Results are checked in order: the first failed one throws after its own messages
                // are logged, and the results after it are neither logged nor checked.
                if (!result.Success)
                {
                    throw new SitecoreCommandExecutionException(result);
                }
            }

            // The count is the number of commands sent, not of successful results; a failure
            // throws before reaching here.
            return users.Count;
        }
    }
}
