/*
 * ILoggerProvider that hands every logger category to an injected ILoggerFactory, so loggers
 * created through it come from that factory. Dispose does nothing, leaving the factory undisposed.
 */
using Microsoft.Extensions.Logging;

namespace Sitecore.DevEx.Configuration.Authentication
{
    internal class OidcClientLogRedirector : ILoggerProvider
    {
        private readonly ILoggerFactory _loggerFactory;
        public OidcClientLogRedirector(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public void Dispose()
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            return _loggerFactory.CreateLogger(categoryName);
        }
    }
}
