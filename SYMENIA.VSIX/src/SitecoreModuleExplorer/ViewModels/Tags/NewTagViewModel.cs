/*
 * Dialog model for naming a new tag. Every change to NewTagName re-runs the pattern check through
 * the PropertyChanged handler, so IsInvalid tracks the text as it is typed. Accept checks once
 * more before raising CloseWindow with a true result.
 */
using System.Text.RegularExpressions;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Tags;

public abstract class NewTagViewModel : AutoBindingObject, INewElementClient, ICloseWindowEventSource
{
    /// <summary>
    /// "MyTag.1" passes, "my tag" fails on the space, and an empty name fails because + needs at
    /// least one character.
    /// </summary>
    private const string AllowedTagNamePattern = @"^[a-zA-Z0-9-_.]+$";

    [NotificationProperty]
    public abstract string NewTagName { get; set; }

    [NotificationProperty]
    public abstract bool IsInvalid { get; set; }

    public RelayCommand Accept => new(DoAccept);

    public event CloseWindowEventSourceEventHandler CloseWindow;

    protected NewTagViewModel()
    {
        // Subscribing in the constructor means every change to NewTagName is validated, including
        // the first.
        PropertyChanged += NewTagViewModel_PropertyChanged;
    }

    internal void RaiseCloseWindow()
    {
        CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs {DialogResult = true});
    }

    private void NewTagViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NewTagName))
        {
            Validate();
        }
    }

    private void DoAccept()
    {
        // The name is validated again here, so Accept with the name never edited is also checked.
        Validate();
        if (!IsInvalid)
        {
            RaiseCloseWindow();
        }
    }

    private void Validate()
    {
        // A null name is tested as an empty string and is therefore marked invalid.
        IsInvalid = !Regex.IsMatch(NewTagName ?? string.Empty, AllowedTagNamePattern);
    }
}
