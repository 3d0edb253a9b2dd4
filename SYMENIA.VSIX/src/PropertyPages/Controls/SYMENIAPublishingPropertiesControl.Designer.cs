namespace SYMENIA.VSIX.PropertyPages.Controls
{
    partial class SYMENIAPublishingPropertiesControl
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
            this.label1 = new System.Windows.Forms.Label();
            this.EnvironmentName = new System.Windows.Forms.TextBox();
            this.PublishOnBuild = new System.Windows.Forms.CheckBox();
            this.TargetsList = new EditableListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.RepublishItems = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.LanguagesList = new EditableListBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.PublishPaths = new EditableListBox();
            this.singleItemsPublisingGroupBox = new System.Windows.Forms.GroupBox();
            this.SubItems = new System.Windows.Forms.CheckBox();
            this.Related = new System.Windows.Forms.CheckBox();
            this.singleItemsPublisingGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(148, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "Environment Name:";
            // 
            // EnvironmentName
            // 
            this.EnvironmentName.Location = new System.Drawing.Point(159, 35);
            this.EnvironmentName.Name = "EnvironmentName";
            this.EnvironmentName.Size = new System.Drawing.Size(374, 26);
            this.EnvironmentName.TabIndex = 2;
            this.EnvironmentName.TextChanged += new System.EventHandler(this.EnvironmentName_TextChanged);
            // 
            // PublishOnBuild
            // 
            this.PublishOnBuild.AutoSize = true;
            this.PublishOnBuild.Location = new System.Drawing.Point(6, 9);
            this.PublishOnBuild.Name = "PublishOnBuild";
            this.PublishOnBuild.Size = new System.Drawing.Size(145, 24);
            this.PublishOnBuild.TabIndex = 0;
            this.PublishOnBuild.Text = "Publish on build";
            this.PublishOnBuild.UseVisualStyleBackColor = true;
            this.PublishOnBuild.CheckedChanged += new System.EventHandler(this.PublishOnBuild_CheckedChanged);
            // 
            // TargetsList
            // 
            this.TargetsList.Location = new System.Drawing.Point(159, 142);
            this.TargetsList.Name = "TargetsList";
            this.TargetsList.Size = new System.Drawing.Size(376, 177);
            this.TargetsList.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 142);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Targets:";
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label3.Location = new System.Drawing.Point(4, 163);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(122, 49);
            this.label3.TabIndex = 5;
            this.label3.Text = "Leave blank for WEB";
            // 
            // RepublishItems
            // 
            this.RepublishItems.AutoSize = true;
            this.RepublishItems.Location = new System.Drawing.Point(6, 71);
            this.RepublishItems.Name = "RepublishItems";
            this.RepublishItems.Size = new System.Drawing.Size(150, 24);
            this.RepublishItems.TabIndex = 3;
            this.RepublishItems.Text = "Republish Items";
            this.RepublishItems.UseVisualStyleBackColor = true;
            this.RepublishItems.CheckedChanged += new System.EventHandler(this.RepublishItems_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 326);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(93, 20);
            this.label4.TabIndex = 6;
            this.label4.Text = "Languages:";
            // 
            // label5
            // 
            this.label5.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label5.Location = new System.Drawing.Point(4, 348);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(148, 75);
            this.label5.TabIndex = 8;
            this.label5.Text = "Leave blank to publish all languages";
            // 
            // LanguagesList
            // 
            this.LanguagesList.Location = new System.Drawing.Point(159, 325);
            this.LanguagesList.Name = "LanguagesList";
            this.LanguagesList.Size = new System.Drawing.Size(376, 166);
            this.LanguagesList.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 25);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(109, 20);
            this.label6.TabIndex = 8;
            this.label6.Text = "Publish Paths:";
            // 
            // label7
            // 
            this.label7.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label7.Location = new System.Drawing.Point(9, 47);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(108, 62);
            this.label7.TabIndex = 11;
            this.label7.Text = "Sitecore path or Guid";
            // 
            // PublishPaths
            // 
            this.PublishPaths.Location = new System.Drawing.Point(159, 25);
            this.PublishPaths.Name = "PublishPaths";
            this.PublishPaths.Size = new System.Drawing.Size(376, 179);
            this.PublishPaths.TabIndex = 9;
            this.PublishPaths.ItemsChanged += new System.EventHandler(this.PublishPaths_ItemsChanged);
            // 
            // singleItemsPublisingGroupBox
            // 
            this.singleItemsPublisingGroupBox.Controls.Add(this.SubItems);
            this.singleItemsPublisingGroupBox.Controls.Add(this.Related);
            this.singleItemsPublisingGroupBox.Controls.Add(this.label6);
            this.singleItemsPublisingGroupBox.Controls.Add(this.PublishPaths);
            this.singleItemsPublisingGroupBox.Controls.Add(this.label7);
            this.singleItemsPublisingGroupBox.Location = new System.Drawing.Point(4, 497);
            this.singleItemsPublisingGroupBox.Name = "singleItemsPublisingGroupBox";
            this.singleItemsPublisingGroupBox.Size = new System.Drawing.Size(541, 273);
            this.singleItemsPublisingGroupBox.TabIndex = 12;
            this.singleItemsPublisingGroupBox.TabStop = false;
            this.singleItemsPublisingGroupBox.Text = "Single items publishing";
            // 
            // SubItems
            // 
            this.SubItems.AutoSize = true;
            this.SubItems.Location = new System.Drawing.Point(13, 240);
            this.SubItems.Name = "SubItems";
            this.SubItems.Size = new System.Drawing.Size(154, 24);
            this.SubItems.TabIndex = 12;
            this.SubItems.Text = "Publish subitems";
            this.SubItems.UseVisualStyleBackColor = true;
            this.SubItems.CheckedChanged += new System.EventHandler(this.SubItems_CheckedChanged);
            // 
            // Related
            // 
            this.Related.AutoSize = true;
            this.Related.Location = new System.Drawing.Point(13, 210);
            this.Related.Name = "Related";
            this.Related.Size = new System.Drawing.Size(181, 24);
            this.Related.TabIndex = 12;
            this.Related.Text = "Publish related items";
            this.Related.UseVisualStyleBackColor = true;
            this.Related.CheckedChanged += new System.EventHandler(this.Related_CheckedChanged);
            // 
            // SYMENIAPublishingPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.singleItemsPublisingGroupBox);
            this.Controls.Add(this.LanguagesList);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.RepublishItems);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.TargetsList);
            this.Controls.Add(this.PublishOnBuild);
            this.Controls.Add(this.EnvironmentName);
            this.Controls.Add(this.label1);
            this.Name = "SYMENIAPublishingPropertiesControl";
            this.Size = new System.Drawing.Size(548, 793);
            this.singleItemsPublisingGroupBox.ResumeLayout(false);
            this.singleItemsPublisingGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox EnvironmentName;
        private System.Windows.Forms.CheckBox PublishOnBuild;
        private EditableListBox TargetsList;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox RepublishItems;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private EditableListBox LanguagesList;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private EditableListBox PublishPaths;
        private System.Windows.Forms.GroupBox singleItemsPublisingGroupBox;
        private System.Windows.Forms.CheckBox SubItems;
        private System.Windows.Forms.CheckBox Related;
    }
}
