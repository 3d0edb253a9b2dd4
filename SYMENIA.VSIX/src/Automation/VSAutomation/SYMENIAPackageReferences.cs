/*
 * Edits and reads PackageReference items in the MSBuild project held by the owning project node,
 * for DTE callers using the package reference automation contract. Each lookup takes items by
 * evaluated include, keeps only those of the PackageReference type and uses the first match.
 * AddOrUpdate and Remove both mark the project file dirty afterward, and TryGetReference returns
 * the version plus only the requested metadata that has values.
 */
using EnvDTE;
using Microsoft;
using Microsoft.Build.Evaluation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VSLangProj150;

namespace SYMENIA.VSIX.Automation.VSAutomation
{
    /// <summary>
    /// Implmentation of VSLangProj150.PackageReferences
    /// </summary>
    [ComVisible(true)]
    public class SYMENIAPackageReferences : PackageReferences
    {
        private readonly OASVSVSProject _ownerVSProject;
        private readonly SYMENIAProjectNode _project;

        private const string PackageReferenceItemType = "PackageReference";
        private const string PackageReferenceVersionMetadataName = "Version";
        public SYMENIAPackageReferences(OASVSVSProject oavsProject, SYMENIAProjectNode project)
        {
            _ownerVSProject = oavsProject;
            _project = project;
        }

        public void AddOrUpdate(string bstrName, string bstrVersion, Array pbstrMetadataElements, Array pbstrMetadataValues)
        {
            Assumes.NotNull(pbstrMetadataElements);
            Assumes.NotNull(pbstrMetadataValues);

            // GetItemsByEvaluatedInclude matches items of every type with that include, so the
            // type filter is needed; if the package is listed twice, only the first item is
            // edited.
            var packageReference = _project.BuildProject.GetItemsByEvaluatedInclude(bstrName)
                .Where(pi => pi.ItemType == PackageReferenceItemType).FirstOrDefault();

            if (packageReference == null)
            {
                // AddItem returns a list of created items, and First takes the one just added for
                // the name.
                packageReference = _project.BuildProject.AddItem(PackageReferenceItemType, bstrName).First();
            }

            packageReference.SetMetadataValue(PackageReferenceVersionMetadataName, bstrVersion);

            // The two arrays are paired by index, and the loop runs over the element names, so the
            // values array must be at least as long. For example, names [PrivateAssets,
            // IncludeAssets] with values [all, ""] set PrivateAssets to all and remove
            // IncludeAssets. A value that is not a string also counts as empty and removes the
            // metadata.
            for (var i = 0; i != pbstrMetadataElements.Length; ++i)
            {
                if (string.IsNullOrEmpty(pbstrMetadataValues.GetValue(i) as string))
                {
                    packageReference.RemoveMetadata(pbstrMetadataElements.GetValue(i) as string);
                }
                else
                {
                    packageReference.SetMetadataValue(pbstrMetadataElements.GetValue(i) as string, pbstrMetadataValues.GetValue(i) as string);
                }
            }
            // Flags the project file as changed so the edit to the in-memory build project gets
            // saved.
            _project.SetProjectFileDirty(true);
        }

        public void Remove(string bstrName)
        {
            var packageReference = _project.BuildProject.GetItemsByEvaluatedInclude(bstrName)
                .Where(pi => pi.ItemType == PackageReferenceItemType).FirstOrDefault();

            if (packageReference != null)
            {
                // Removes the item through the project that owns it.
                packageReference.Project.RemoveItem(packageReference);
            }

            // The project is marked dirty even when no matching reference was found.
            _project.SetProjectFileDirty(true);
        }

        public bool TryGetReference(string bstrName, Array parrbstrDesiredMetadata, out string pbstrVersion, out Array pbstrMetadataElements, out Array pbstrMetadataValues)
        {
            Assumes.NotNull(parrbstrDesiredMetadata);
            var packageReference = _project.BuildProject.GetItemsByEvaluatedInclude(bstrName)
                .Where(pi => pi.ItemType == PackageReferenceItemType).FirstOrDefault();

            if (packageReference != null)
            {
                pbstrVersion = packageReference.GetMetadataValue(PackageReferenceVersionMetadataName);
                List<string> outNames = new List<string>();
                List<string> outValues = new List<string>();

                // MSBuild returns an empty string for missing metadata, so the empty check drops
                // both absent and blank entries while keeping names and values aligned by index.
                foreach (string name in parrbstrDesiredMetadata)
                {
                    string thisValue = packageReference.GetMetadataValue(name);
                    if (!string.IsNullOrEmpty(thisValue))
                    {
                        outNames.Add(name);
                        outValues.Add(thisValue);
                    }
                }

                pbstrMetadataElements = outNames.ToArray();
                pbstrMetadataValues = outValues.ToArray();

                return true;
            }
            else
            {
                // When no match is found, the outputs are empty rather than null, so callers can
                // read them without checks after a false return.
                pbstrVersion = string.Empty;
                pbstrMetadataElements = Array.Empty<string>();
                pbstrMetadataValues = Array.Empty<string>();

                return false;
            }
        }

        public DTE DTE => _ownerVSProject.DTE;

        public object Parent => _ownerVSProject;

        public EnvDTE.Project ContainingProject => _ownerVSProject.Project;


        public Array InstalledPackages
        {
            get
            {
                // With no build project loaded, an empty array is returned instead of throwing.
                if (_project.BuildProject == null)
                {
                    return Enumerable.Empty<Microsoft.Build.Evaluation.ProjectItem>().ToArray();
                }

                // Yields each PackageReference include, so a package listed twice appears twice.
                return _project.BuildProject.GetItems(PackageReferenceItemType)
                    .Select(i => i.EvaluatedInclude).ToArray();
            }
        }
    }
}
