/*
 * Shows a window with a module sync list and an editable list box. Every event handler overwrites
 * the same status label, so it shows only the latest event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sitecore.JalvaZa.SYMENIA.Controls;
using SYMENIA.VSIX.PropertyPages.Controls;

namespace ControlsExample
{
    /// <summary>
    /// A small form hosting both controls; the status line shows what their events report.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var form = new Form { Text = "Controls example", ClientSize = new Size(480, 450) };
            var status = new Label { Dock = DockStyle.Bottom, Height = 24 };
            var modules = new SyncListControl { Title = "Modules", Location = new Point(8, 8), Size = new Size(465, 170) };
            var targets = new EditableListBox { Location = new Point(8, 185) };

            modules.IncludeModeChanged += mode => status.Text = $"Mode: {mode}";
            modules.SelectedItemsChanged += items => status.Text = $"Selected: {string.Join(", ", items.Select(i => i.Key))}";
            // Each item of the inner list is turned into text by string.Join.
            targets.ItemsChanged += (s, e) => status.Text = $"Targets: {string.Join(", ", targets.EditableList.Items.Cast<object>())}";

            form.Controls.Add(modules);
            form.Controls.Add(targets);
            form.Controls.Add(status);
            // The module list is filled once the form loads, with Feature.A checked and the mode
            // set to Include.
            form.Load += (s, e) => modules.Init(new List<SyncListItem>
            {
                new SyncListItem { Key = "Feature.A", DisplayText = "Feature.A", IsChecked = true },
                new SyncListItem { Key = "Feature.B", DisplayText = "Feature.B" },
            }, IncludeMode.Include);

            // Blocks until the form is closed.
            Application.Run(form);
        }
    }
}
