namespace SYMENIA.VSIX.PropertyPages.Controls
{
    partial class SYMENIAIndexesPropertiesControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.ManageIndex = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.EnvironmentName = new System.Windows.Forms.TextBox();
            this.AllIndexes = new System.Windows.Forms.RadioButton();
            this.SelectedIndexes = new System.Windows.Forms.RadioButton();
            this.IndexName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.IndexList = new System.Windows.Forms.ListBox();
            this.AddIndexName = new System.Windows.Forms.Button();
            this.RemoveIndexName = new System.Windows.Forms.Button();
            this.Verbose = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // ManageIndex
            // 
            this.ManageIndex.AutoSize = true;
            this.ManageIndex.Location = new System.Drawing.Point(3, 3);
            this.ManageIndex.Name = "ManageIndex";
            this.ManageIndex.Size = new System.Drawing.Size(143, 21);
            this.ManageIndex.TabIndex = 0;
            this.ManageIndex.Text = "ManagementTask";
            this.ManageIndex.UseVisualStyleBackColor = true;
            this.ManageIndex.CheckedChanged += new System.EventHandler(this.ManageIndex_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(132, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Environment Name:";
            // 
            // EnvironmentName
            // 
            this.EnvironmentName.Location = new System.Drawing.Point(145, 30);
            this.EnvironmentName.Name = "EnvironmentName";
            this.EnvironmentName.Size = new System.Drawing.Size(301, 22);
            this.EnvironmentName.TabIndex = 2;
            this.EnvironmentName.TextChanged += new System.EventHandler(this.EnvironmentName_TextChanged);
            // 
            // AllIndexes
            // 
            this.AllIndexes.AutoSize = true;
            this.AllIndexes.Location = new System.Drawing.Point(3, 87);
            this.AllIndexes.Name = "AllIndexes";
            this.AllIndexes.Size = new System.Drawing.Size(96, 21);
            this.AllIndexes.TabIndex = 4;
            this.AllIndexes.TabStop = true;
            this.AllIndexes.Text = "All Indexes";
            this.AllIndexes.UseVisualStyleBackColor = true;
            this.AllIndexes.CheckedChanged += new System.EventHandler(this.AllIndexes_CheckedChanged);
            // 
            // SelectedIndexes
            // 
            this.SelectedIndexes.AutoSize = true;
            this.SelectedIndexes.Location = new System.Drawing.Point(3, 114);
            this.SelectedIndexes.Name = "SelectedIndexes";
            this.SelectedIndexes.Size = new System.Drawing.Size(136, 21);
            this.SelectedIndexes.TabIndex = 5;
            this.SelectedIndexes.TabStop = true;
            this.SelectedIndexes.Text = "Selected Indexes";
            this.SelectedIndexes.UseVisualStyleBackColor = true;
            this.SelectedIndexes.CheckedChanged += new System.EventHandler(this.SelectedIndexes_CheckedChanged);
            // 
            // IndexName
            // 
            this.IndexName.Location = new System.Drawing.Point(95, 232);
            this.IndexName.Name = "IndexName";
            this.IndexName.Size = new System.Drawing.Size(351, 22);
            this.IndexName.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 235);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 17);
            this.label2.TabIndex = 7;
            this.label2.Text = "Index Name:";
            // 
            // IndexList
            // 
            this.IndexList.FormattingEnabled = true;
            this.IndexList.ItemHeight = 16;
            this.IndexList.Location = new System.Drawing.Point(3, 142);
            this.IndexList.Name = "IndexList";
            this.IndexList.Size = new System.Drawing.Size(443, 84);
            this.IndexList.TabIndex = 6;
            this.IndexList.SelectedIndexChanged += new System.EventHandler(this.IndexList_SelectedIndexChanged);
            // 
            // AddIndexName
            // 
            this.AddIndexName.Location = new System.Drawing.Point(290, 260);
            this.AddIndexName.Name = "AddIndexName";
            this.AddIndexName.Size = new System.Drawing.Size(75, 29);
            this.AddIndexName.TabIndex = 9;
            this.AddIndexName.Text = "Add";
            this.AddIndexName.UseVisualStyleBackColor = true;
            this.AddIndexName.Click += new System.EventHandler(this.AddIndexName_Click);
            // 
            // RemoveIndexName
            // 
            this.RemoveIndexName.Location = new System.Drawing.Point(371, 260);
            this.RemoveIndexName.Name = "RemoveIndexName";
            this.RemoveIndexName.Size = new System.Drawing.Size(75, 29);
            this.RemoveIndexName.TabIndex = 10;
            this.RemoveIndexName.Text = "Remove";
            this.RemoveIndexName.UseVisualStyleBackColor = true;
            this.RemoveIndexName.Click += new System.EventHandler(this.RemoveIndexName_Click);
            // 
            // Verbose
            // 
            this.Verbose.AutoSize = true;
            this.Verbose.Location = new System.Drawing.Point(0, 60);
            this.Verbose.Name = "Verbose";
            this.Verbose.Size = new System.Drawing.Size(83, 21);
            this.Verbose.TabIndex = 3;
            this.Verbose.Text = "Verbose";
            this.Verbose.UseVisualStyleBackColor = true;
            this.Verbose.CheckedChanged += new System.EventHandler(this.Verbose_CheckedChanged);
            // 
            // SYMENIAIndexesPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Verbose);
            this.Controls.Add(this.RemoveIndexName);
            this.Controls.Add(this.AddIndexName);
            this.Controls.Add(this.IndexList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.IndexName);
            this.Controls.Add(this.SelectedIndexes);
            this.Controls.Add(this.AllIndexes);
            this.Controls.Add(this.EnvironmentName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ManageIndex);
            this.Name = "SYMENIAIndexesPropertiesControl";
            this.Size = new System.Drawing.Size(607, 374);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox ManageIndex;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox EnvironmentName;
        private System.Windows.Forms.RadioButton AllIndexes;
        private System.Windows.Forms.RadioButton SelectedIndexes;
        private System.Windows.Forms.TextBox IndexName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox IndexList;
        private System.Windows.Forms.Button AddIndexName;
        private System.Windows.Forms.Button RemoveIndexName;
        private System.Windows.Forms.CheckBox Verbose;
    }
}
