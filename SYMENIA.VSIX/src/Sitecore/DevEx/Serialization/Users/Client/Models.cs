/*
 * Holds the user command types and reads or writes one user per YAML file.
 * YamlUserSerializationFormatter maps between the YAML document and IUserData through the private
 * UserFile class, whose property names serve as the YAML keys. Reading skips unknown keys and
 * fills missing lists, and writing omits null values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.Users.Client.Models.Interfaces;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Sitecore.DevEx.Serialization.Users.Client.Models.Interfaces
{
    /// <summary>
    /// The kind of change a command asks of the server; SyncAsync queues Add and Update for source
    /// users and Remove for orphans.
    /// </summary>
    public enum UserCommandType
    {
        Add,
        Update,
        Remove
    }

    /// <summary>
    /// One change to a user on the server, sent with the others of its queue.
    /// </summary>
    public interface IUserCommand
    {
        IUserData UserData { get; }

        UserCommandType UserCommandType { get; }
    }

    /// <summary>
    /// Reads and writes one serialized user per file.
    /// </summary>
    public interface IUserSerializationFormatter
    {
        string FileExtension { get; }

        Task<IUserData> ReadSerializedUser(Stream stream, string path);

        Task WriteSerializedUser(IUserData user, Stream stream);
    }
}

namespace Sitecore.DevEx.Serialization.Users.Client.Models
{
    public class UserCommand : IUserCommand
    {
        public IUserData UserData { get; set; }

        public UserCommandType UserCommandType { get; set; }
    }

    /// <summary>
    /// A user as YAML: "User: domain\name", the account fields, "Roles" and "ProfileProperties" (Name, Content).
    /// </summary>
    public class YamlUserSerializationFormatter : IUserSerializationFormatter
    {
        public string FileExtension => ".yml";

        public Task<IUserData> ReadSerializedUser(Stream stream, string path)
        {
            UserFile user;
            try
            {
                // leaveOpen keeps the caller's stream open, since the caller disposes it; the
                // encoding is taken from a byte order mark, UTF-8 otherwise.
                using var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true);
                // Unknown keys are skipped rather than failing, so files with extra fields still
                // read.
                user = new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<UserFile>(reader);
            }
            catch (YamlException e)
            {
                throw new YamlFormatException($"{path} is not a valid serialized user: {e.Message}", e);
            }

            // An empty file deserializes to null, which this check also rejects with the same
            // message.
            if (string.IsNullOrWhiteSpace(user?.User))
            {
                throw new YamlFormatException($"{path} holds no user name.");
            }

            // Missing Roles or ProfileProperties become empty lists, so users of the result never
            // see null there.
            return Task.FromResult<IUserData>(new SerializedUserData
            {
                UserName = user.User, Comment = user.Comment, Email = user.Email, IsApproved = user.IsApproved,
                Roles = user.Roles ?? new List<string>(), ProfileProperties = user.ProfileProperties ?? new List<UserProfileProperty>()
            });
        }

        public Task WriteSerializedUser(IUserData user, Stream stream)
        {
            // UTF-8 without a byte order mark; disposing the writer as the method exits flushes it
            // and leaves the stream open.
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true);
            // Every file starts with the YAML document marker and uses LF line endings, whatever
            // the platform.
            writer.Write("---\n");
            // OmitNull drops null Comment and Email keys; reading maps their absence back to null.
            new SerializerBuilder().ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull).WithNewLine("\n").Build().Serialize(writer, new UserFile
            {
                User = user.UserName, Comment = user.Comment, Email = user.Email, IsApproved = user.IsApproved,
                Roles = user.RoleNames.ToList(), ProfileProperties = user.ProfileProperties ?? new List<UserProfileProperty>()
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Property names are used as the YAML keys as they stand, so renaming one changes the file
        /// format.
        /// </summary>
        private class UserFile
        {
            public string User { get; set; }

            public string Comment { get; set; }

            public string Email { get; set; }

            public bool IsApproved { get; set; }

            public List<string> Roles { get; set; }

            public List<UserProfileProperty> ProfileProperties { get; set; }
        }
    }
}
