/*
 * A list editor: Add puts the box's text into the list and Remove drops the selected entry, each
 * raising ItemsChanged. Selecting an entry copies its text into the box, and the handlers wired in
 * InitializeComponent keep the box, the buttons and the selection in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
  public class EditableListBox : UserControl
  {
    private IContainer components;
    private TextBox NewItem;
    private Button Add;
    private Button Remove;
    public ListBox EditableList;

    [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
    public event EventHandler ItemsChanged;
    
    public EditableListBox()
    {
      InitializeComponent();
      Add.Enabled = false;
      Remove.Enabled = false;
    }

    private void Add_Click(object sender, EventArgs e)
    {
      // A duplicate is not added and raises no event, but it is still selected below.
      if (!EditableList.Items.Contains(NewItem.Text))
      {
        EditableList.Items.Add(NewItem.Text);
        OnItemsChanged();
      }
      EditableList.SelectedItem = NewItem.Text;
    }

    private void Remove_Click(object sender, EventArgs e)
    {
      if (EditableList.SelectedItem == null) return;
      EditableList.Items.Remove(EditableList.SelectedItem);
      OnItemsChanged();
    }

    private void NewItem_TextChanged(object sender, EventArgs e)
    {
      // Empty text disables Add, including when a cleared selection empties the box.
      Add.Enabled = !string.IsNullOrEmpty(NewItem.Text);
    }

    private void EditableList_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (EditableList.SelectedIndex != -1)
      {
        // Selecting an entry, also from Add_Click, fills the box with its text and so keeps Add
        // enabled.
        NewItem.Text = EditableList.SelectedItem.ToString();
        Remove.Enabled = true;
        return;
      }
      Remove.Enabled = false;
      NewItem.Text = null;
    }

    protected virtual void OnItemsChanged()
    {
      ItemsChanged?.Invoke(this, EventArgs.Empty);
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
      EditableList = new ListBox();
      NewItem = new TextBox();
      Add = new Button();
      Remove = new Button();
      SuspendLayout();

      EditableList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      EditableList.FormattingEnabled = true;
      EditableList.IntegralHeight = false;
      EditableList.Location = new Point(0, 0);
      EditableList.Margin = new Padding(2, 2, 2, 2);
      EditableList.Name = "EditableList";
      EditableList.Size = new Size(398, 180);
      EditableList.TabIndex = 0;
      EditableList.SelectedIndexChanged += EditableList_SelectedIndexChanged;

      NewItem.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      NewItem.Location = new Point(0, 184);
      NewItem.Margin = new Padding(2, 2, 2, 2);
      NewItem.Name = "NewItem";
      NewItem.Size = new Size(398, 20);
      NewItem.TabIndex = 1;
      NewItem.TextChanged += NewItem_TextChanged;

      Add.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      Add.Location = new Point(283, 206);
      Add.Margin = new Padding(2, 2, 2, 2);
      Add.Name = "Add";
      Add.Size = new Size(56, 23);
      Add.TabIndex = 2;
      Add.Text = "Add";
      Add.UseVisualStyleBackColor = true;
      Add.Click += Add_Click;

      Remove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      Remove.Location = new Point(344, 206);
      Remove.Margin = new Padding(2, 2, 2, 2);
      Remove.Name = "Remove";
      Remove.Size = new Size(56, 23);
      Remove.TabIndex = 3;
      Remove.Text = "Remove";
      Remove.UseVisualStyleBackColor = true;
      Remove.Click += Remove_Click;

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(Remove);
      Controls.Add(Add);
      Controls.Add(NewItem);
      Controls.Add(EditableList);
      Margin = new Padding(2, 2, 2, 2);
      Name = "EditableListBox";
      Size = new Size(400, 229);
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
