/*
 * Offers three modes, Include All, Include or Exclude, plus a checked list that the user can edit
 * only in the last two. Radio changes pass through SetIncludeMode and check changes through
 * CheckBoxList_ItemCheck. Both keep each item's IsChecked and its check box matched and raise
 * SelectedItemsChanged with the checked items.
 */
namespace Sitecore.JalvaZa.SYMENIA.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Drawing;

  public enum IncludeMode
  {
    IncludeAll,
    Include,
    Exclude,
  }

  public delegate void IncludeModeHandler(IncludeMode mode);

  public delegate void SelectedItemsHandler(ICollection<SyncListItem> items);

  public class SyncListControl : UserControl
  {
    [Category("Action")]
    public event IncludeModeHandler IncludeModeChanged;

    [Category("Action")]
    public event SelectedItemsHandler SelectedItemsChanged;

    [Category("Data")]
    public String Title
    {
      get
      {
        return groupBox.Text;
      }

      set
      {
        groupBox.Text = value;
      }
    }

    /// <summary>
    /// Starts as IncludeAll, the enum's zero value, which matches the radio checked by default.
    /// </summary>
    private IncludeMode _currentIncludeMode;
    private ICollection<SyncListItem> _currentItems = new List<SyncListItem>();

    private IContainer components;
    private GroupBox groupBox;
    private RadioButton radioIncludeAll;
    private CheckedListBox checkBoxList;
    private RadioButton radioExclude;
    private RadioButton radioInclude;

    public SyncListControl()
    {
      InitializeComponent();
      this.EnabledChanged += SyncListControl_EnabledChanged;
    }

    /// <summary>
    /// The mode is applied first, to the items already held, so the new items keep their own
    /// IsChecked flags.
    /// </summary>
    public void Init(ICollection<SyncListItem> items, IncludeMode mode)
    {
      this.SetIncludeMode(mode);
      this.SetItems(items);
    }

    private void SetIncludeMode(IncludeMode mode)
    {
      switch (mode)
      {
        case IncludeMode.IncludeAll:
          // Clears both the item flag and its check box, so the event below always gets an empty
          // list.
          for (int i = 0; i < _currentItems.Count; ++i)
          {
            _currentItems.ElementAt(i).IsChecked = false;
            checkBoxList.SetItemChecked(i, false);
          }

          this.SelectedItemsChanged?.Invoke(_currentItems.Where(i => i.IsChecked).ToList());

          checkBoxList.Enabled = false;
          this.radioIncludeAll.Checked = true;
          break;
        case IncludeMode.Include:
          checkBoxList.Enabled = true;
          this.radioInclude.Checked = true;
          break;
        case IncludeMode.Exclude:
          checkBoxList.Enabled = true;
          this.radioExclude.Checked = true;
          break;
        default:
          throw new ArgumentOutOfRangeException("mode", mode, null);
      }

      // Checking a radio here raises CheckedChanged, which re-enters this method, so this
      // comparison limits IncludeModeChanged to one raise per real mode change.
      if (_currentIncludeMode == mode)
      {
        return;
      }

      _currentIncludeMode = mode;
      this.IncludeModeChanged?.Invoke(mode);
    }

    private void SetItems(ICollection<SyncListItem> items)
    {
      // The DataSource is cleared first because Items cannot be edited while bound, and the new
      // collection must be an IList, such as a List, to bind.
      checkBoxList.DataSource = null;
      checkBoxList.Items.Clear();
      _currentItems = items;
      checkBoxList.DataSource = _currentItems;
      checkBoxList.DisplayMember = "DisplayText";

      // Binding does not carry IsChecked over, so each box is set from its item by index.
      for (int i = 0; i < _currentItems.Count; ++i)
      {
        checkBoxList.SetItemChecked(i, items.ElementAt(i).IsChecked);
      }
    }

    private void IncludeState_CheckedChanged(object sender, EventArgs e)
    {
      // Exclude is the fallback when neither of the other radios is checked.
      IncludeMode mode = IncludeMode.Exclude;
      if (this.radioIncludeAll.Checked)
      {
        mode = IncludeMode.IncludeAll;
      }
      else if (this.radioInclude.Checked)
      {
        mode = IncludeMode.Include;
      }

      this.SetIncludeMode(mode);
    }

    /// <summary>
    /// ItemCheck fires before the box changes, so the new state comes from e.NewValue, and e.Index
    /// matches the item's position because the list is bound in order.
    /// </summary>
    private void CheckBoxList_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // IsChecked follows the check box itself, whether it changes by click, keyboard or code.
      _currentItems.ElementAt(e.Index).IsChecked = e.NewValue == CheckState.Checked;

      this.SelectedItemsChanged?.Invoke(_currentItems.Where(i => i.IsChecked).ToList());
    }

    private void SyncListControl_EnabledChanged(object sender, EventArgs e)
    {
      this.groupBox.Enabled = this.Enabled;
      // The list stays disabled under IncludeAll even when the control is enabled again.
      this.checkBoxList.Enabled = this.Enabled && (_currentIncludeMode != IncludeMode.IncludeAll);
      this.radioInclude.Enabled = this.Enabled;
      this.radioExclude.Enabled = this.Enabled;
      this.radioIncludeAll.Enabled = this.Enabled;
      this.Refresh();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.groupBox = new GroupBox();
      this.radioIncludeAll = new RadioButton();
      this.checkBoxList = new CheckedListBox();
      this.radioExclude = new RadioButton();
      this.radioInclude = new RadioButton();
      this.groupBox.SuspendLayout();
      this.SuspendLayout();

      this.groupBox.Controls.Add(this.radioIncludeAll);
      this.groupBox.Controls.Add(this.checkBoxList);
      this.groupBox.Controls.Add(this.radioExclude);
      this.groupBox.Controls.Add(this.radioInclude);
      this.groupBox.Location = new Point(2, 3);
      this.groupBox.Margin = new Padding(2, 3, 2, 3);
      this.groupBox.Name = "groupBox";
      this.groupBox.Padding = new Padding(2, 3, 2, 3);
      this.groupBox.Size = new Size(461, 162);
      this.groupBox.TabIndex = 5;
      this.groupBox.TabStop = false;
      this.groupBox.Text = "List";

      this.radioIncludeAll.AutoSize = true;
      this.radioIncludeAll.Checked = true;
      this.radioIncludeAll.Location = new Point(5, 17);
      this.radioIncludeAll.Margin = new Padding(2, 3, 2, 3);
      this.radioIncludeAll.Name = "radioIncludeAll";
      this.radioIncludeAll.Size = new Size(74, 17);
      this.radioIncludeAll.TabIndex = 0;
      this.radioIncludeAll.TabStop = true;
      this.radioIncludeAll.Text = "Include &All";
      this.radioIncludeAll.UseVisualStyleBackColor = true;
      this.radioIncludeAll.CheckedChanged += IncludeState_CheckedChanged;

      this.checkBoxList.CheckOnClick = true;
      this.checkBoxList.FormattingEnabled = true;
      this.checkBoxList.Location = new Point(136, 17);
      this.checkBoxList.Margin = new Padding(2, 3, 2, 3);
      this.checkBoxList.Name = "checkBoxList";
      this.checkBoxList.Size = new Size(322, 139);
      this.checkBoxList.TabIndex = 3;
      this.checkBoxList.ItemCheck += CheckBoxList_ItemCheck;

      this.radioExclude.AutoSize = true;
      this.radioExclude.Location = new Point(5, 61);
      this.radioExclude.Margin = new Padding(2, 3, 2, 3);
      this.radioExclude.Name = "radioExclude";
      this.radioExclude.Size = new Size(63, 17);
      this.radioExclude.TabIndex = 2;
      this.radioExclude.Text = "&Exclude";
      this.radioExclude.UseVisualStyleBackColor = true;
      this.radioExclude.CheckedChanged += IncludeState_CheckedChanged;

      this.radioInclude.AutoSize = true;
      this.radioInclude.Location = new Point(5, 39);
      this.radioInclude.Margin = new Padding(2, 3, 2, 3);
      this.radioInclude.Name = "radioInclude";
      this.radioInclude.Size = new Size(60, 17);
      this.radioInclude.TabIndex = 1;
      this.radioInclude.Text = "&Include";
      this.radioInclude.UseVisualStyleBackColor = true;
      this.radioInclude.CheckedChanged += IncludeState_CheckedChanged;

      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.groupBox);
      this.Margin = new Padding(2, 2, 2, 2);
      this.Name = "SyncListControl";
      this.Size = new Size(467, 169);
      this.groupBox.ResumeLayout(false);
      this.groupBox.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
