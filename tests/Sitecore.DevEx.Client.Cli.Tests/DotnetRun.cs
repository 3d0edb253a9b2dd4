/*
 * Starts the dotnet host as a child process in a given folder and returns its exit code and
 * standard output. It also derives paths from the test assembly's base directory. Repository is
 * the folder five levels above that directory, and Configuration is the name of its parent folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>Runs the dotnet command in a folder, and finds this repository's projects.</summary>
    internal static class DotnetRun
    {
        private static readonly DirectoryInfo BaseDirectory = new DirectoryInfo(AppContext.BaseDirectory);

        public static string Repository => BaseDirectory.Parent.Parent.Parent.Parent.Parent.FullName;

        public static string Configuration => BaseDirectory.Parent.Name;

        public static (int ExitCode, string Output) Run(string dir, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            using var process = Process.Start(start);
            // Reading to the end before WaitForExit keeps a full output pipe from stalling the
            // child.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
