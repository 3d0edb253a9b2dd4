// Stand-in for MPF for Projects' ProjectNode, ReferenceContainerNode, IReferenceContainer, MSBuildResult,
// ImageHandler and FileTemplateProcessor: only the members the extension's project node calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    public enum MSBuildResult
    {
        Successful,
        Failed
    }

    public interface IReferenceContainer
    {
    }

    public class ReferenceContainerNode : IReferenceContainer
    {
        public ReferenceContainerNode(ProjectNode root)
        {
            ProjectMgr = root;
        }

        public ProjectNode ProjectMgr { get; }
    }

    public class ImageHandler
    {
        public ImageList ImageList { get; } = new ImageList { ImageSize = new Size(16, 16) };

        public void AddImage(Image image) => ImageList.Images.Add(image);
    }

    /// <summary>
    /// Copies a template file to its target; this stand-in knows no tokens, so nothing is replaced.
    /// </summary>
    public class FileTemplateProcessor
    {
        public void UntokenFile(string source, string destination) => File.Copy(source, destination, true);

        public void Reset()
        {
        }
    }

    public abstract class ProjectNode
    {
        private IOleServiceProvider _site;

        protected ProjectNode(Package package)
        {
            Package = package;
        }

        public Package Package { get; }

        public abstract Guid ProjectGuid { get; }

        public abstract string ProjectType { get; }

        public virtual int ImageIndex => 0;

        public virtual object Object => null;

        public bool SupportsProjectDesigner { get; set; }

        public ImageHandler ImageHandler { get; } = new ImageHandler();

        public FileTemplateProcessor FileTemplateProcessor { get; } = new FileTemplateProcessor();

        /// <summary>The MSBuild project behind the node, set by whoever loads the project file.</summary>
        public Microsoft.Build.Evaluation.Project BuildProject { get; set; }

        public bool IsProjectFileDirty { get; private set; }

        /// <summary>
        /// This stub only stores the site. MPF's SetSite also wraps the site in a service provider,
        /// which later service lookups use.
        /// </summary>
        public virtual int SetSite(IOleServiceProvider site)
        {
            _site = site;
            return VSConstants.S_OK;
        }

        public void SetProjectFileDirty(bool value) => IsProjectFileDirty = value;

        public virtual void AddFileFromTemplate(string source, string target) => FileTemplateProcessor.UntokenFile(source, target);

        /// <summary>
        /// The empty body loads no references. MPF's ProcessReferences creates and adds a reference
        /// container when none exists, then loads the references from the build project.
        /// </summary>
        public virtual void ProcessReferences()
        {
        }

        public virtual IReferenceContainer GetReferenceContainer() => null;

        public virtual object GetProperty(int propId) => propId == (int)__VSHPROPID.VSHPROPID_TypeName ? ProjectType : null;

        /// <summary>
        /// Builds the target of the loaded project on a worker thread and reports the result on the UI thread.
        /// </summary>
        public virtual void BuildAsync(uint vsopts, string config, string platform, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            var project = BuildProject;
            Task.Run(() =>
            {
                project.SetGlobalProperty("Configuration", config);
                project.SetGlobalProperty("Platform", platform);
                project.ReevaluateIfNecessary();
                var ok = project.Build(target ?? "Build");
                ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    output?.OutputStringThreadSafe($"{ProjectType}: {target ?? "Build"} {(ok ? "succeeded" : "failed")}.{Environment.NewLine}");
                    uiThreadCallback?.Invoke(ok ? MSBuildResult.Successful : MSBuildResult.Failed, target);
                });
            });
        }

        protected virtual Guid[] GetConfigurationIndependentPropertyPages() => new Guid[0];

        protected virtual Guid[] GetConfigurationDependentPropertyPages() => new Guid[0];

        protected virtual ConfigProvider CreateConfigProvider() => new ConfigProvider(this);
    }
}
