/*
 * Holds one field's name together with its old and new values.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  public class UserFieldCommand
  {
    public string FieldName { get; set; }

    public string OldValue { get; set; }

    public string NewValue { get; set; }
  }
}
