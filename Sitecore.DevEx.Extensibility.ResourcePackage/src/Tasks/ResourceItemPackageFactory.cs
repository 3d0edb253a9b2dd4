/*
 * Creates the package object for one database. It derives a per-database output file from the
 * Output option and enforces the Overwrite rule, deleting an existing file when overwriting is
 * allowed. It also makes sure the target directory exists before the package is constructed.
 */
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.ResourcePackage.Client.Package;
using System;
using System.IO;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public class ResourceItemPackageFactory : IResourceItemPackageFactory
    {
        private readonly IServiceProvider _container;

        public ResourceItemPackageFactory(IServiceProvider container)
        {
            _container = container;
        }
        public ResourceItemPackage GetItemPackage(PackageCreateTaskOptionsBase options, string databaseName)
        {
            // ActivatorUtilities takes the FileInfo as an explicit constructor argument and
            // resolves any other ResourceItemPackage constructor parameters from the container.
            return ActivatorUtilities.CreateInstance<ResourceItemPackage>(_container, ProcessPackageFile(options, databaseName));
        }

        /// <summary>
        /// The database name goes before the file name: "out.dat" becomes "items.master.out.dat",
        /// and "pkg/out.dat" becomes "pkg/items.master.out.dat".
        /// </summary>
        protected FileInfo ProcessPackageFile(PackageCreateTaskOptionsBase options, string databaseName)
        {
            string outputPath;
            // Either separator triggers the directory split, and Path.Combine rejoins with the
            // platform separator; a bare file name resolves against the current working directory.
            if (options.Output.Contains("\\") || options.Output.Contains("/"))
            {
                var fileName = Path.GetFileName(options.Output);
                var directoryPath = Path.GetDirectoryName(options.Output);
                outputPath = Path.Combine(directoryPath, $"items.{databaseName}.{fileName}");
            }
            else
            {
                outputPath = $"items.{databaseName}.{options.Output}";
            }

            // The existence check runs on the composed per-database name, so "out.dat" only
            // conflicts with an existing "items.master.out.dat", not with "out.dat".
            if (File.Exists(outputPath) && !options.Overwrite)
            {
                throw new TaskValidationException($"The output path {outputPath} already existed, but Overwrite was false.");
            }

            var outFile = new FileInfo(outputPath);

            if (outFile.Exists && options.Overwrite)
            {
                // delete it to make a new one
                outFile.Delete();
            }

            // Missing parent directories are created; Create does nothing when the directory
            // already exists.
            outFile.Directory?.Create();
            return outFile;
        }
    }
}
