/*
 * Dialog model for entering a new field filter. Accept parses the typed GUID text into FieldId and
 * checks the description, and closes the window only when both are valid.
 */
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class NewFieldFilterViewModel : ModuleExplorerFieldFilterViewModel, INewElementClient,
    ICloseWindowEventSource
{
    [NotificationProperty]
    public abstract string FieldIdString { get; set; }
    [NotificationProperty]
    public abstract bool InvalidFieldId { get; set; }
    [NotificationProperty]
    public abstract bool InvalidDescription { get; set; }

    public event CloseWindowEventSourceEventHandler CloseWindow;

    internal void RaiseCloseWindow()
    {
        CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs { DialogResult = true });
    }

    public RelayCommand Accept => new(DoAccept);

    private void DoAccept()
    {
        // On a parse failure FieldId keeps its previous value and only the flag is set.
        if (System.Guid.TryParse(FieldIdString, out var convertedId))
        {
            FieldId = convertedId;
            InvalidFieldId = false;
        }
        else
        {
            InvalidFieldId = true;
        }

        // A null or empty description is invalid, but whitespace passes.
        InvalidDescription = string.IsNullOrEmpty(Description);

        // Both flags are set before this check, so the view can show both errors at once.
        if (!InvalidDescription && !InvalidFieldId)
        {
            RaiseCloseWindow();
        }
    }
}
