/*
 * Stamps the running tool's own four-part file version into three XML files named on the command
 * line: the version element of a nuspec, the Version attribute of a VSIX manifest's Identity, and
 * a PackageReference Version in an MSBuild project. Each updater loads the file through an
 * XmlReader, binds a prefix to the file's namespace, selects the first XPath match, overwrites it,
 * closes the reader and saves over the same path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SetFileVersions
{
    class Program
    {
        static void Main(string[] args)
        {
            FileVersionInfo currentVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string versionNumber = $"{currentVersion.FileMajorPart}.{currentVersion.FileMinorPart}.{currentVersion.FileBuildPart}.{currentVersion.FilePrivatePart}";
            // Needs at least three arguments in the order nuspec, manifest, project; with fewer,
            // indexing throws only after the earlier files are already saved.
            SetNuSpecVersionNumber(versionNumber, args[0]);
            SetManifestVersion(versionNumber, args[1]); 
            SetSYMENIAProjectVersion(versionNumber, args[2]);
        }

        private static void SetSYMENIAProjectVersion(string versionNumber, string filePath)
        {
            var projectXmlReader = XmlReader.Create(filePath);
            var projectXDocument = XDocument.Load(projectXmlReader);

            // XPath has no default namespace, so elements in the file's default namespace only
            // match through a bound prefix.
            var nsm = new XmlNamespaceManager(projectXmlReader.NameTable);
            nsm.AddNamespace("ns", "http://schemas.microsoft.com/developer/msbuild/2003");

            // Only the first matching Version element is changed; with no match this returns null
            // and the assignment throws.
            var targetElement = projectXDocument.XPathSelectElement("/ns:Project/ns:ItemGroup/ns:PackageReference/ns:Version", nsm);
            targetElement.Value = versionNumber;

            // Clears read-only so Save can overwrite the file.
            File.SetAttributes(filePath, FileAttributes.Normal);
            // Closing first releases the reader's open file handle, which would otherwise block
            // saving to the same path.
            projectXmlReader.Close();
            projectXDocument.Save(filePath);

            Console.WriteLine($"Updated required build component version version in {filePath}");
        }

        private static void SetNuSpecVersionNumber(string versionNumber, string filePath)
        {
            var nuspecXmlReader = XmlReader.Create(filePath);
            var nuspecXDocument = XDocument.Load(nuspecXmlReader);

            var nsm = new XmlNamespaceManager(nuspecXmlReader.NameTable);
            nsm.AddNamespace("ns", "http://schemas.microsoft.com/packaging/2011/08/nuspec.xsd");

            var targetElement = nuspecXDocument.XPathSelectElement("/ns:package/ns:metadata/ns:version", nsm);
            targetElement.Value = versionNumber;

            File.SetAttributes(filePath, FileAttributes.Normal);
            nuspecXmlReader.Close();
            nuspecXDocument.Save(filePath);

            Console.WriteLine($"Updated nuspec version in {filePath}");
        }

        private static void SetManifestVersion(string versionNumber, string filePath)
        {
            var manifestXmlReader = XmlReader.Create(filePath);
            var manifestXDocument = XDocument.Load(manifestXmlReader);

            var nsm = new XmlNamespaceManager(manifestXmlReader.NameTable);
            nsm.AddNamespace("ns", "http://schemas.microsoft.com/developer/vsx-schema/2011");

            // Attribute returns null if Identity has no Version attribute.
            var targetAttribute = manifestXDocument.XPathSelectElement("/ns:PackageManifest/ns:Metadata/ns:Identity", nsm).Attribute("Version");
            targetAttribute.Value = versionNumber;

            File.SetAttributes(filePath, FileAttributes.Normal);
            manifestXmlReader.Close();
            manifestXDocument.Save(filePath);

            Console.WriteLine($"Updated manifest version in {filePath}");
        }
    }
}
