/*
 * Checks the build tasks that need no server. It covers which modules BuildSERPackage packs under
 * each include/exclude mode, how BuildTaskLogger turns a message carrying an in-line position into
 * an MSBuild error with file, line and column, and the error text two tasks log when the
 * environment or the sitecore.json root is missing. Each case works on a new TestProject folder
 * and reads what the recording Engine kept.
 */
using System.IO;
using System.Threading;
using Microsoft.Build.Utilities;
using Microsoft.Extensions.Logging;
using SYMENIA.BuildComponents.Logging;
using Xunit;

namespace SYMENIA.BuildComponents.Tests
{
    /// <summary>Rules that need no server.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Expected results per case: IncludeAll packs both modules whatever is selected, Include
        /// packs only Beta, Exclude with "Beta;;" leaves Alpha (the empty entries name no module),
        /// and lower-case "include" packs both, as IncludeAll does.
        /// </summary>
        [Theory]
        [InlineData("IncludeAll", "Beta", "Alpha,Beta")]
        [InlineData("Include", "Beta", "Beta")]
        [InlineData("Exclude", "Beta;;", "Alpha")]
        [InlineData("include", "Beta", "Alpha,Beta")]
        public void BuildSERPackage_PacksTheModulesIncludeExcludeModulesSelects(string mode, string selected, string modules)
        {
            var project = new TestProject();

            // The package is expected at Dir/pkg.itempackage, which is the file the assertion
            // below opens.
            var (result, engine) = project.Run(new BuildSERPackage { OutputPath = project.Dir + "/", ProjectName = "pkg", IncludeExcludeModules = mode, SelectedModules = selected });

            // engine.Log is the failure message, so a failed run shows everything the task logged.
            Assert.True(result, engine.Log);
            Assert.Equal(modules, TestProject.Modules(Path.Combine(project.Dir, "pkg.itempackage")));
        }

        [Fact]
        public void Logger_TurnsAnInLineIntoTheFileLineAndColumnOfItsBlock()
        {
            var engine = new Engine();
            var logger = new BuildTaskLogger(new TaskLoggingHelper(engine, "Test"));
            // Two errors separated by a blank line; the first gives its position on the next line
            // as "in path(≈line:column)".
            logger.LogError("Bad field\n  in /p/a.yml(≈12:4)\n\nSecond problem");

            // The event starts signalled, and the test relies on every queued message having
            // reached the engine by the time ProcessLogMessages returns.
            using (var done = new AutoResetEvent(true))
            {
                logger.ProcessLogMessages(done, CancellationToken.None);
            }

            Assert.Equal(2, engine.Errors.Count);
            Assert.Equal(("/p/a.yml", 12, 4, "SYMENIA000", "Bad field"), (engine.Errors[0].File, engine.Errors[0].LineNumber, engine.Errors[0].ColumnNumber, engine.Errors[0].Code, engine.Errors[0].Message.Trim()));
            Assert.Equal("Second problem", engine.Errors[1].Message.Trim());
            // With no marker, the file falls back to the engine's ProjectFileOfTaskNode.
            Assert.Equal("test.proj", engine.Errors[1].File);
        }

        [Fact]
        public void FailingTasks_ReturnFalseWithTheirErrorText()
        {
            var project = new TestProject();
            // Without a server URL, TestProject writes no user.json, so no environment is defined.
            var (result, engine) = project.Run(new RebuildIndex { Environment = "nowhere" });
            Assert.False(result);
            Assert.Equal("Error rebuilding index: Environment 'nowhere' is not defined. Use the login or connect command to define it.", Assert.Single(engine.Errors).Message);

            // A new empty folder under the temp path, where no sitecore.json is found.
            var noRoot = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // Built by hand on the same engine, so its error is the second entry, Errors[1].
            var index = new PopulateIndexSchema { Environment = "default", BuildEngine = engine, ProjectDirectory = noRoot };
            Assert.False(index.Execute());
            Assert.Equal($"Error populating schema: Cant find folder containing sitecore.json for {noRoot}", engine.Errors[1].Message);
        }
    }
}
