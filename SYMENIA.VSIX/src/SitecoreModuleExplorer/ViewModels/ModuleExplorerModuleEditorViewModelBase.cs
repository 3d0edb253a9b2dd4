/*
 * Base for view models that edit a module element in a Visual Studio window frame. Derived classes
 * supply the frame, the caption and the document name. This class sets the caption, shows the
 * frame, and keeps it in CurrentFrame so that CloseFrame can close it later.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Contracts;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerModuleEditorViewModelBase : ModuleExplorerBaseViewModel
    {
        public IVsWindowFrame CurrentFrame { get; set; }

        public ModuleExplorerModuleEditorViewModelBase(ModuleExplorerModuleViewModel ownerModule)
        {
            OwnerModule = ownerModule;
        }

        public ModuleExplorerModuleViewModel OwnerModule { get; set; }
        protected override void DoOpenEditor(object param)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(DoOpenEditor));
            var frame = CreateEditorFrame();
            if (frame == null)
            {
                // When no frame can be created yet, it waits about 200 ms, switches back to the
                // main thread and tries again, and it keeps retrying until a frame is returned.
                Task.Run(async () =>
                {
                    System.Threading.Thread.Sleep(200);
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    DoOpenEditor(param);
                });
                return;
            }
            frame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, FrameCaption);
            frame.Show();

            CurrentFrame = frame;
        }

        protected abstract IVsWindowFrame CreateEditorFrame();

        protected abstract string FrameCaption { get; }

        public abstract string DocumentName { get; }

        public virtual void CloseFrame()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CloseFrame));
            if (CurrentFrame != null)
            {
                CurrentFrame.CloseFrame(0x10100u);
                // Cleared so that a second call does nothing.
                CurrentFrame = null;
            }
        }
    }
}
