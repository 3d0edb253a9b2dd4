using System;

namespace Sitecore.DevEx.Configuration.Exceptions
{
    /// <summary>
    ///     Is thrown when a duplicated package version is found in an EnvironmentConfiguration.
    /// </summary>
    public class DuplicatedPackageException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DuplicatedPackageException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DuplicatedPackageException(string message)
            : base(message)
        {
        }
    }
}
