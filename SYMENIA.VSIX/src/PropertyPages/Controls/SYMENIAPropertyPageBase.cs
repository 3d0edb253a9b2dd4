/*
 * Keeps a WinForms property page control disabled until the extension's service container is
 * ready, then runs the page's load steps on the UI thread and enables it. A subclass sets
 * SettingsPage and passes PagePropertyLoadWrapper the code that copies stored values into its
 * controls. It overrides UpdateControlState to decide which controls are usable, and the wrapper
 * calls that hook after the load steps. Helpers read the SIC configuration synchronously and
 * compute a CheckedListBox's ticked names during ItemCheck.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using SYMENIA.VSIX.Configuration.Models;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
    public class SYMENIAPropertyPageBase<T> : System.Windows.Forms.UserControl where T : class
    {
        protected T SettingsPage { get; set; }

        protected virtual void UpdateControlState()
        {
            //Nothing to do by default
        }

        public SYMENIAPropertyPageBase()
        {
            // The page stays disabled until PagePropertyLoadWrapper finishes, so nothing can be
            // edited before values are loaded; if loading throws, the page stays disabled.
            Enabled = false;
        }

        /// <summary>
        /// The ticked names joined with ';' as they are once the change that raised ItemCheck is
        /// applied. ItemCheck fires before the state changes, so the new value is taken from the
        /// event.
        /// </summary>
        protected static string CheckedNamesAfter(CheckedListBox list, ItemCheckEventArgs e)
        {
            // Example: with items A, B and C, where A is ticked and C is being ticked (index 2,
            // NewValue Checked), the result is "A;C"; with nothing ticked it is an empty string.
            return string.Join(";", Enumerable.Range(0, list.Items.Count)
                .Where(i => i == e.Index ? e.NewValue != CheckState.Unchecked : list.GetItemChecked(i))
                .Select(i => list.Items[i].ToString()));
        }

        protected static SYMENIAConfiguration GetSICConfiguration()
        {
            // Run blocks the caller until the async call completes, so synchronous UI code can use
            // the result directly.
            return ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
                var service = SVSVSIXPackage.Container.GetRequiredService<Contracts.ISVSService>();
                return await service.GetConfigurationAsync(false).ConfigureAwait(true);
            });
        }

        protected void PagePropertyLoadWrapper(System.Action pageLoadActions)
        {
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    // Polls every 500 ms, with no time limit, until the container exists and the
                    // package's service is set.
                    while (SVSVSIXPackage.Container == null || SVSVSIXPackage.Container.GetService<SVSVSIXPackage>().SYMENIAService == null)
                    {
                        await Task.Delay(500).ConfigureAwait(true);
                    }

                    // Controls must be touched on the UI thread. The page's UpdatingProperties
                    // flag is set for the load steps and cleared in finally, whether they succeed
                    // or throw.
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                    ((SettingsPageBase)(object)SettingsPage).UpdatingProperties = true;

                    pageLoadActions?.Invoke();
                    UpdateControlState();
                    Enabled = true;

                    return;
                }
                catch (Exception ex)
                {
                    SVSVSIXPackage.Container.GetRequiredService<ILoggerFactory>().CreateLogger("PropertyPage").LogError(ex, "Error loading " + typeof(T).Name + " property page");
                    return;
                }
                finally
                {
                    ((SettingsPageBase)(object)SettingsPage).UpdatingProperties = false;
                }
            });

        }
    }
}
