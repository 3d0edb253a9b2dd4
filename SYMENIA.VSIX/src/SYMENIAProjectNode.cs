using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX;
using SYMENIA.VSIX.PropertyPages;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SYMENIA.VSIX
{
    /// <summary>
    /// Project node for the SYMENIA project type: adds its icon to the shared image list, exposes the
    /// automation object and project capabilities, and uses SYMENIAConfigProvider for configurations.
    /// </summary>
    public class SYMENIAProjectNode : ProjectNode
    {
        SVSVSIXPackage _package;
        static ImageList _imageList;
        /// <summary>
        /// Static, so every node shares the index recorded by the most recently constructed node.
        /// </summary>
        internal static int _imageIndex;
        IReferenceContainer _invisibleReferenceFolder;

        static SYMENIAProjectNode()
        {
            _imageList = Utilities.GetImageList(typeof(SYMENIAProjectFactory).Assembly.GetManifestResourceStream("SYMENIA.VSIX.Resources.SYMENIAProject.png"));
        }

        public override Guid ProjectGuid
        {
            get { return SVSVSIXPackage.ProjectFactoryGuid; }
        }

        public override string ProjectType
        {
            get { return "SYMENIA Project"; }
        }

        public override int ImageIndex
        {
            get { return _imageIndex; }
        }

        public SYMENIAProjectNode(SVSVSIXPackage package)
            : base(package)
        {
            _package = package;
            SupportsProjectDesigner = true;

            // The current count becomes the index of the first image appended below, so it must be
            // read before the loop.
            _imageIndex = this.ImageHandler.ImageList.Images.Count;

            foreach (Image img in _imageList.Images)
            {
                this.ImageHandler.AddImage(img);
            }

            // Add Telemetry for the project
            Telemetry.EventManager.AddEvent(new Telemetry.Event
            {
                EventID = Telemetry.EventIDs.SYMENIABuildProject
            });
        }

        public override void AddFileFromTemplate(string source, string target)
        {
            // Reset clears template state so tokens from this file do not carry into the next one.
            this.FileTemplateProcessor.UntokenFile(source, target);
            this.FileTemplateProcessor.Reset();
        }

        /// <summary>
        /// Overriden from base so that references are not processed.
        /// </summary>
        public override void ProcessReferences()
        {
        }

        public override void BuildAsync(uint vsopts, string config, string platform, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            // If the build dependencies have been affected, we need to make sure that if another part of
            // the build depends on the build output, it gets built
            if (this.BuildProject.GetProperty("CoreBuildDependsOn").EvaluatedValue.Contains("Compile"))
            {
                this.BuildProject.MarkDirty();
                this.BuildProject.ReevaluateIfNecessary();
            }

            base.BuildAsync(vsopts, config, platform, output, target, uiThreadCallback);
        }

        public override IReferenceContainer GetReferenceContainer()
        {
            // The reference container node must be a singleton as it is there that we keep track of all the
            // references
            if (null == _invisibleReferenceFolder)
            {
                _invisibleReferenceFolder = new ReferenceContainerNode(this);
            }

            return _invisibleReferenceFolder;
        }

        /// <summary>
        /// Each access creates a new Lazy, so Object returns a new automation object every time
        /// rather than a cached one.
        /// </summary>
        Lazy<Automation.VSAutomation.OASVSVSProject> _projectObject
        {
            get
            {
                return new Lazy<Automation.VSAutomation.OASVSVSProject>(() =>
                        new Automation.VSAutomation.OASVSVSProject(this));
            }
        }

        public override object Object
        {
            get
            {
                return _projectObject.Value;
            }
        }

        public override object GetProperty(int propId)
        {
            // Answers capability queries only with the three listed capabilities; every other
            // property goes to the base node.
            if (propId == (int)__VSHPROPID8.VSHPROPID_ProjectCapabilitiesChecker)
            {
                return new VsProjectCapabilitiesPresenceChecker();
            }
            return base.GetProperty(propId);
        }

        #region Property Pages
        /// <summary>
        /// Returns the guids of the property pages that are independent with respect to project's configuration
        /// </summary>
        protected override Guid[] GetConfigurationIndependentPropertyPages()
        {
            Guid[] guids = new Guid[1];
            guids[0] = typeof(SYMENIAGeneralPropertyPage).GUID;

            return guids;
        }

        /// <summary>
        /// Returns the guids of the property pages that are dependent with respect to project's configuration.
        /// </summary>
        protected override Guid[] GetConfigurationDependentPropertyPages()
        {
            Guid[] guids = new Guid[4];
            guids[0] = typeof(SYMENIASerializationPackagePropertyPage).GUID;
            guids[1] = typeof(SYMENIASerializationPushPropertyPage).GUID;
            guids[2] = typeof(SYMENIAPublishingPropertyPage).GUID;
            guids[3] = typeof(SYMENIARebuildIndexPropertyPage).GUID;

            return guids;
        }

        /// <summary>
        /// Creates the configuration provider
        /// </summary>
        protected override ConfigProvider CreateConfigProvider()
        {
            return new SYMENIAConfigProvider(this);
        }
        #endregion

        /// <summary>
        /// Capability set never changes, so HasChangedSince always reports false and callers need
        /// not re-query.
        /// </summary>
        class VsProjectCapabilitiesPresenceChecker : IVsBooleanSymbolPresenceChecker
        {
            /// <summary>The list of project capability strings that SYMENIA does support.</summary>
            private static readonly HashSet<string> ActualProjectCapabilities = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "AssemblyReferences",
                "DeclaredSourceItems",
                "UserSourceItems",
            };

            public bool HasChangedSince(ref object versionObject) => false;

            public bool IsSymbolPresent(string symbol) => ActualProjectCapabilities.Contains(symbol);
        }
    }
}
