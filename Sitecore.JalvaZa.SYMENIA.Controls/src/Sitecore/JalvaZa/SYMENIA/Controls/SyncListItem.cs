/*
 * One check box entry: DisplayText is shown and IsChecked holds its state.
 */
namespace Sitecore.JalvaZa.SYMENIA.Controls
{
  public class SyncListItem
  {
    public bool IsChecked { get; set; }

    public string DisplayText { get; set; }

    public string Key { get; set; }
  }
}
