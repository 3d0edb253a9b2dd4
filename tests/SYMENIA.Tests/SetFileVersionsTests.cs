/*
 * Runs the SetFileVersions program through dotnet on three temporary files: a nuspec, a VSIX
 * manifest and a project file. It checks that the program writes its own file version into the
 * nuspec version element, the manifest Identity Version, and the first Version element of the
 * project file. The second package reference keeps its 0.0.2.
 */
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace SYMENIA.Tests
{
    public class SetFileVersionsTests
    {
        [Fact]
        public void StampsOwnFileVersionIntoNuspecManifestAndProject()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string nuspec = Path.Combine(dir, "a.nuspec");
            string manifest = Path.Combine(dir, "source.extension.vsixmanifest");
            string project = Path.Combine(dir, "a.csproj");
            File.WriteAllText(nuspec, "<package xmlns=\"http://schemas.microsoft.com/packaging/2011/08/nuspec.xsd\"><metadata><version>0.0.1</version></metadata></package>");
            File.WriteAllText(manifest, "<PackageManifest xmlns=\"http://schemas.microsoft.com/developer/vsx-schema/2011\"><Metadata><Identity Id=\"x\" Version=\"0.0.1\" /></Metadata></PackageManifest>");
            // The two references have different versions, so the test can tell which one the
            // program changes.
            File.WriteAllText(project, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><PackageReference Include=\"A\"><Version>0.0.1</Version></PackageReference><PackageReference Include=\"B\"><Version>0.0.2</Version></PackageReference></ItemGroup></Project>");

            // The program is looked up beside the test assembly, so it must be copied into the
            // test output.
            string program = Path.Combine(Path.GetDirectoryName(typeof(SetFileVersionsTests).Assembly.Location), "SetFileVersions.dll");
            // The expected value is the program's own file version, read from its file.
            string expected = FileVersionInfo.GetVersionInfo(program).FileVersion;
            var start = new ProcessStartInfo("dotnet") { ArgumentList = { program, nuspec, manifest, project }, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full output pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
            var versions = XDocument.Load(project).Descendants(ns + "Version");
            // In document order, A's 0.0.1 becomes the file version while B's 0.0.2 stays.
            Assert.Equal(new[] { expected, "0.0.2" }, System.Linq.Enumerable.Select(versions, v => v.Value));
            Assert.Contains($"<version>{expected}</version>", File.ReadAllText(nuspec));
            // The nuspec element and the manifest attribute are both checked as plain text.
            Assert.Contains($"Version=\"{expected}\"", File.ReadAllText(manifest));
        }
    }
}
