/*
 * Backs a dialog for choosing which known DevEx extensibility plugins a configuration lists, as
 * entries of the form "Name v.Version". The constructor copies the incoming entries and reads the
 * current version from the assembly holding ContainerExtensions. It then builds one check-list
 * item per known plugin and flags present entries whose stored version is lower. Accept writes the
 * choices back into CurrentPlugins and then raises CloseWindow with a true result.
 * UpdateOldVersions only clears the flags, so old entries are rewritten at the current version on
 * the next Accept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Client;
using Sitecore.DevEx.Client.Services;

using Microsoft.Extensions.DependencyInjection;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class ModuleExplorerManagePluginsViewModel : AutoBindingObject, ICloseWindowEventSource
{
	/// <summary>
	/// Only these names get check-list rows, and only entries starting with one of them plus " v."
	/// are rewritten or removed; any other entries in CurrentPlugins stay as they are.
	/// </summary>
	private readonly string[] _defaultPlugins =
	{
		"Sitecore.DevEx.Extensibility.Serialization",
		"Sitecore.DevEx.Extensibility.Publishing",
		"Sitecore.DevEx.Extensibility.Indexing",
		"Sitecore.DevEx.Extensibility.ResourcePackage",
		"Sitecore.DevEx.Extensibility.Database"
	};

	[NotificationProperty]
    public abstract ObservableCollection<PluginCheckListItem> SelectedPlugins { get; set; }

    private readonly Version _currentVersion;

    public ModuleExplorerManagePluginsViewModel(IEnumerable<string> plugins)
    {
        var assemblyService = SVSVSIXPackage.Container.GetRequiredService<IAssemblyService>();
        // Every entry written by Accept carries this version, and older stored versions are
        // flagged against it.
        _currentVersion = assemblyService.GetAssemblyVersion(typeof(ContainerExtensions));

        // A null sequence gives an empty list, which is what Create passes; the entries are copied
        // into a new list, so edits never reach the caller's sequence.
        CurrentPlugins = new List<string>(plugins ?? Enumerable.Empty<string>());
        SelectedPlugins = [];

        PopulateKnownPlugins();
    }

    public RelayCommand Accept => new(DoAccept);
    public List<string> CurrentPlugins { get; set; }
    public RelayCommand UpdateOldVersions => new(DoUpdateOldVersions, CanUpdateOldVersions);

    public event CloseWindowEventSourceEventHandler CloseWindow;

    public static ModuleExplorerManagePluginsViewModel Create()
    {
        // The single null argument reaches the constructor as plugins, so the dialog starts with
        // no current entries.
        return AutoPropertyProxy.Allocate<ModuleExplorerManagePluginsViewModel>(new object[] { null });
    }

    internal void RaiseCloseWindow()
    {
        CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs { DialogResult = true });
    }

    private void PopulateKnownPlugins()
    {
        SelectedPlugins.Clear();

        foreach (var defaultPlugin in _defaultPlugins)
        {
            var selectedPlugin = CurrentPlugins.FirstOrDefault(p =>
                p.StartsWith($"{defaultPlugin} v.", System.StringComparison.InvariantCultureIgnoreCase));

            if (selectedPlugin != null)
            {
                // The text after the first " v." is parsed, e.g.
                // "Sitecore.DevEx.Extensibility.Publishing v.4.1.0" yields 4.1.0.
                System.Version.TryParse(
                    selectedPlugin.Substring(selectedPlugin.IndexOf(" v.",
                                                 System.StringComparison.InvariantCultureIgnoreCase) + 3),
                    out var currentKnownPluginVersion);

                var checkListItem = AutoPropertyProxy.Allocate<PluginCheckListItem>(o =>
                {
                    o.Checked = true;
                    o.PluginName = defaultPlugin;
                    // With a stored 4.1.0 against a current 5.0.0, the item starts as OldVersion.
                    o.OldVersion = currentKnownPluginVersion < _currentVersion;
                });

                SelectedPlugins.Add(checkListItem);
            }
            else
            {
                var checkListItem = AutoPropertyProxy.Allocate<PluginCheckListItem>(o =>
                {
                    o.Checked = false;
                    o.PluginName = defaultPlugin;
                    o.OldVersion = false;
                });

                SelectedPlugins.Add(checkListItem);
            }
        }
    }

    private void UpdateCurrentPlugins()
    {
        foreach (var checkedPlugin in SelectedPlugins.Where(p => p.Checked))
        {
            // Checked items still flagged OldVersion are skipped, so their old entry survives
            // Accept unchanged unless UpdateOldVersions cleared the flag first.
            if (!checkedPlugin.OldVersion)
            {
                var existingPlugin = CurrentPlugins.FirstOrDefault(p =>
                    p.StartsWith($"{checkedPlugin.PluginName} v.", System.StringComparison.InvariantCultureIgnoreCase));

                // Only the first matching entry is replaced, e.g. "X v.4.1.0" becomes "X v.5.0.0"
                // when the current version is 5.0.0.
                CurrentPlugins.Remove(existingPlugin);
                // Unchecked plugins have their existing entries removed after this loop.
                CurrentPlugins.Add($"{checkedPlugin.PluginName}" + " v." + _currentVersion);
            }
        }

        foreach (var uncheckedPlugin in SelectedPlugins.Where(p => !p.Checked))
        {
            CurrentPlugins.RemoveAll(p =>
                p.StartsWith($"{uncheckedPlugin.PluginName} v.", System.StringComparison.InvariantCultureIgnoreCase));
        }
    }

    private void DoAccept()
    {
        // The list is updated before the window closes, so CloseWindow handlers read the final
        // CurrentPlugins.
        UpdateCurrentPlugins();

        RaiseCloseWindow();
    }

    private bool CanUpdateOldVersions()
    {
        // Enables the command only while some item is still flagged.
        return SelectedPlugins.Any(kp => kp.OldVersion);
    }

    private void DoUpdateOldVersions()
    {
        foreach (var plugin in SelectedPlugins)
        {
            // Nothing is written here; the cleared flags let the next Accept rewrite those checked
            // entries at the current version.
            plugin.OldVersion = false;
        }
    }
}
