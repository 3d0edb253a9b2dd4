/*
 * Builds the list of differences shown for a user update by comparing the user's current data with
 * its updated data. PopulateFieldCommands collapses the expander and, when an operation exists,
 * appends entries for changed plain fields, then roles, then profile properties, in that order.
 * Entries already in UpdatedFieldCommands are kept. The profile step searches the entries added
 * before it, so its merge depends on this order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SYMENIA.VSIX.Models.Users;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users;

public abstract partial class UserSyncUpdateViewModel : UserSyncOperationBase
{
    [NotificationProperty]
    public abstract ObservableCollection<UserFieldCommand> UpdatedFieldCommands { get; set; }

    [NotificationProperty]
    public abstract bool? IsExpanded { get; set; }

    private void PopulateFieldCommands()
    {
        // Set before the null check, so the view is collapsed even when there is nothing to
        // compare.
        IsExpanded = false;

        if (UserOperation == null)
        {
            return;
        }

        PopulateFields();
        PopulateRoles();
        PopulateProfileProperties();
    }

    private void PopulateFields()
    {
        // Both sides use the null-conditional, so a missing data object compares as null, and a
        // value present on only one side counts as a change.
        if (UserOperation.UserData?.Comment != UserOperation.UpdatedUserData?.Comment)
        {
            UpdatedFieldCommands.Add(
                new UserFieldCommand
                {
                    FieldName = "Comment",
                    NewValue = UserOperation.UpdatedUserData?.Comment,
                    OldValue = UserOperation.UserData?.Comment
                });
        }

        if (UserOperation.UserData?.Email != UserOperation.UpdatedUserData?.Email)
        {
            UpdatedFieldCommands.Add(
                new UserFieldCommand
                {
                    FieldName = "Email",
                    NewValue = UserOperation.UpdatedUserData?.Email,
                    OldValue = UserOperation.UserData?.Email
                });
        }

        // If one side's data is missing, e.g. null against true, this counts as a change and that
        // side's text is null.
        if (UserOperation.UserData?.IsApproved != UserOperation.UpdatedUserData?.IsApproved)
        {
            UpdatedFieldCommands.Add(
                new UserFieldCommand
                {
                    FieldName = "Is Approved",
                    NewValue = UserOperation.UpdatedUserData?.IsApproved.ToString(),
                    OldValue = UserOperation.UserData?.IsApproved.ToString()
                });
        }
    }

    private void PopulateRoles()
    {
        // Missing role lists become empty, so a user with no data on one side is compared against
        // an empty list.
        var oldRoles = UserOperation.UserData?.Roles ?? [];
        var newRoles = UserOperation.UpdatedUserData?.Roles ?? [];

        if (!oldRoles.Equals(newRoles))
        {
            // Compares content when Equals is false: old [a, b] and new [b, a] add nothing, while
            // [a] and [b] add one entry.
            if (oldRoles.Count != newRoles.Count || newRoles.Except(oldRoles).Any())
            {
                UpdatedFieldCommands.Add(
                    new UserFieldCommand
                    {
                        FieldName = "Roles",
                        NewValue = string.Join(", ", newRoles),
                        OldValue = string.Join(", ", oldRoles)
                    });
            }
        }
    }

    private void PopulateProfileProperties()
    {
        var oldCustomProfileProperties =
            UserOperation.UserData?.ProfileProperties ?? [];
        var newCustomProfileProperties =
            UserOperation.UpdatedUserData?.ProfileProperties ?? [];

        // Old properties with no Equals match in the new list; each becomes an entry with only
        // OldValue.
        var deletedProps = oldCustomProfileProperties
            .Where(p => newCustomProfileProperties.All(np => !np.Equals(p)))
            .ToList();

        // New properties with no Equals match in the old list; a property found under the same
        // name in both lists but not Equal appears here and in deletedProps.
        var addedProps = newCustomProfileProperties
            .Where(np => oldCustomProfileProperties.All(p => !p.Equals(np)))
            .ToList();

        // Returns with nothing added when the lists are equal, or when they are the same size with
        // no unmatched item.
        if (oldCustomProfileProperties.Equals(newCustomProfileProperties) ||
            (oldCustomProfileProperties.Count == newCustomProfileProperties.Count &&
             !addedProps.Any() && !deletedProps.Any()))
        {
            return;
        }

        foreach (var deletedProp in deletedProps)
        {
            UpdatedFieldCommands.Add(new UserFieldCommand
            {
                FieldName = deletedProp.Name,
                OldValue = deletedProp.Content
            });
        }

        foreach (var addedProp in addedProps)
        {
            // The name match ignores case and searches every entry added so far, e.g. old
            // "Phone"="1" and new "phone"="2" end as one entry with OldValue "1" and NewValue "2".
            var existedProp = UpdatedFieldCommands
                .FirstOrDefault(p =>
                    p.FieldName.Equals(addedProp.Name, System.StringComparison.InvariantCultureIgnoreCase));

            if (existedProp != null)
            {
                existedProp.NewValue = addedProp.Content;
            }
            else
            {
                UpdatedFieldCommands.Add(new UserFieldCommand
                {
                    FieldName = addedProp.Name,
                    NewValue = addedProp.Content
                });
            }
        }
    }
}
