using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>
    /// The management server stand-in, started as a child process on a free loopback port for the
    /// tests of one class; what it logs is kept for the tests to read.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _log = new StringBuilder();

        public string Url { get; }

        public StandInServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory);
            var server = Path.Combine(baseDirectory.Parent.Parent.Parent.Parent.Parent.FullName,
                "stubs", "ManagementServer", "bin", baseDirectory.Parent.Name, baseDirectory.Name, "ManagementServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { server, "--urls", Url }, RedirectStandardOutput = true });
            _process.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            WaitFor("Now listening");
        }

        /// <summary>
        /// Waits up to ten seconds for the server to log the given text.
        /// </summary>
        public bool WaitFor(string text)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; Thread.Sleep(100))
            {
                lock (_log)
                {
                    if (_log.ToString().Contains(text))
                        return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
