using System.Windows.Forms;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
    partial class SYMENIASerializationPushPropertiesControl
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.PushDuringBuild = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.PushModules = new System.Windows.Forms.GroupBox();
            this.IncludeAllModules = new System.Windows.Forms.RadioButton();
            this.ModuleList = new System.Windows.Forms.CheckedListBox();
            this.ExcludeModules = new System.Windows.Forms.RadioButton();
            this.IncludeModules = new System.Windows.Forms.RadioButton();
            this.WhatIfPush = new System.Windows.Forms.CheckBox();
            this.SkipFilesystemValidation = new System.Windows.Forms.CheckBox();
            this.EnvironmentName = new System.Windows.Forms.TextBox();
            this.PublishOnPush = new System.Windows.Forms.CheckBox();
            this.PushModules.SuspendLayout();
            this.SuspendLayout();
            // 
            // PushDuringBuild
            // 
            this.PushDuringBuild.AutoSize = true;
            this.PushDuringBuild.Location = new System.Drawing.Point(3, 3);
            this.PushDuringBuild.Name = "PushDuringBuild";
            this.PushDuringBuild.Size = new System.Drawing.Size(341, 21);
            this.PushDuringBuild.TabIndex = 0;
            this.PushDuringBuild.Text = "&Push Serialized items to environment during build";
            this.PushDuringBuild.UseVisualStyleBackColor = true;
            this.PushDuringBuild.CheckedChanged += new System.EventHandler(this.PushDuringBuild_CheckedChanged);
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
            // PushModules
            // 
            this.PushModules.Controls.Add(this.IncludeAllModules);
            this.PushModules.Controls.Add(this.ModuleList);
            this.PushModules.Controls.Add(this.ExcludeModules);
            this.PushModules.Controls.Add(this.IncludeModules);
            this.PushModules.Location = new System.Drawing.Point(3, 143);
            this.PushModules.Name = "PushModules";
            this.PushModules.Size = new System.Drawing.Size(801, 224);
            this.PushModules.TabIndex = 6;
            this.PushModules.TabStop = false;
            this.PushModules.Text = "Push Modules";
            // 
            // IncludeAllModules
            // 
            this.IncludeAllModules.AutoSize = true;
            this.IncludeAllModules.Checked = true;
            this.IncludeAllModules.Location = new System.Drawing.Point(6, 21);
            this.IncludeAllModules.Name = "IncludeAllModules";
            this.IncludeAllModules.Size = new System.Drawing.Size(150, 21);
            this.IncludeAllModules.TabIndex = 0;
            this.IncludeAllModules.TabStop = true;
            this.IncludeAllModules.Text = "Include &All Modules";
            this.IncludeAllModules.UseVisualStyleBackColor = true;
            this.IncludeAllModules.CheckedChanged += new System.EventHandler(this.IncludeExclude_CheckedChanged);
            // 
            // ModuleList
            // 
            this.ModuleList.CheckOnClick = true;
            this.ModuleList.FormattingEnabled = true;
            this.ModuleList.Location = new System.Drawing.Point(181, 21);
            this.ModuleList.Name = "ModuleList";
            this.ModuleList.Size = new System.Drawing.Size(428, 174);
            this.ModuleList.TabIndex = 3;
            this.ModuleList.SelectedIndexChanged += new System.EventHandler(this.ModuleList_SelectedIndexChanged);
            // 
            // ExcludeModules
            // 
            this.ExcludeModules.AutoSize = true;
            this.ExcludeModules.Location = new System.Drawing.Point(6, 75);
            this.ExcludeModules.Name = "ExcludeModules";
            this.ExcludeModules.Size = new System.Drawing.Size(135, 21);
            this.ExcludeModules.TabIndex = 2;
            this.ExcludeModules.Text = "&Exclude Modules";
            this.ExcludeModules.UseVisualStyleBackColor = true;
            this.ExcludeModules.CheckedChanged += new System.EventHandler(this.IncludeExclude_CheckedChanged);
            // 
            // IncludeModules
            // 
            this.IncludeModules.AutoSize = true;
            this.IncludeModules.Location = new System.Drawing.Point(6, 48);
            this.IncludeModules.Name = "IncludeModules";
            this.IncludeModules.Size = new System.Drawing.Size(131, 21);
            this.IncludeModules.TabIndex = 1;
            this.IncludeModules.Text = "&Include Modules";
            this.IncludeModules.UseVisualStyleBackColor = true;
            this.IncludeModules.CheckedChanged += new System.EventHandler(this.IncludeExclude_CheckedChanged);
            // 
            // WhatIfPush
            // 
            this.WhatIfPush.AutoSize = true;
            this.WhatIfPush.Location = new System.Drawing.Point(3, 60);
            this.WhatIfPush.Name = "WhatIfPush";
            this.WhatIfPush.Size = new System.Drawing.Size(133, 21);
            this.WhatIfPush.TabIndex = 3;
            this.WhatIfPush.Text = "Do What-if Push";
            this.WhatIfPush.UseVisualStyleBackColor = true;
            this.WhatIfPush.CheckedChanged += new System.EventHandler(this.WhatIfPush_CheckedChanged);
            // 
            // SkipFilesystemValidation
            // 
            this.SkipFilesystemValidation.AutoSize = true;
            this.SkipFilesystemValidation.Location = new System.Drawing.Point(3, 87);
            this.SkipFilesystemValidation.Name = "SkipFilesystemValidation";
            this.SkipFilesystemValidation.Size = new System.Drawing.Size(191, 21);
            this.SkipFilesystemValidation.TabIndex = 4;
            this.SkipFilesystemValidation.Text = "Skip file system validation";
            this.SkipFilesystemValidation.UseVisualStyleBackColor = true;
            this.SkipFilesystemValidation.CheckedChanged += new System.EventHandler(this.SkipFilesystemValidation_CheckedChanged);
            // 
            // EnvironmentName
            // 
            this.EnvironmentName.Location = new System.Drawing.Point(138, 30);
            this.EnvironmentName.Name = "EnvironmentName";
            this.EnvironmentName.Size = new System.Drawing.Size(338, 22);
            this.EnvironmentName.TabIndex = 2;
            this.EnvironmentName.TextChanged += new System.EventHandler(this.EnvironmentName_TextChanged);
            // 
            // PublishOnPush
            // 
            this.PublishOnPush.AutoSize = true;
            this.PublishOnPush.Location = new System.Drawing.Point(3, 114);
            this.PublishOnPush.Name = "PublishOnPush";
            this.PublishOnPush.Size = new System.Drawing.Size(131, 21);
            this.PublishOnPush.TabIndex = 5;
            this.PublishOnPush.Text = "Publish on push";
            this.PublishOnPush.UseVisualStyleBackColor = true;
            this.PublishOnPush.CheckedChanged += new System.EventHandler(this.PublishOnPush_CheckedChanged);
            // 
            // SYMENIASerializationPushPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PublishOnPush);
            this.Controls.Add(this.EnvironmentName);
            this.Controls.Add(this.SkipFilesystemValidation);
            this.Controls.Add(this.WhatIfPush);
            this.Controls.Add(this.PushModules);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PushDuringBuild);
            this.Name = "SYMENIASerializationPushPropertiesControl";
            this.Size = new System.Drawing.Size(851, 459);
            this.PushModules.ResumeLayout(false);
            this.PushModules.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CheckBox PushDuringBuild;
        private Label label1;
        private GroupBox PushModules;
        private RadioButton IncludeAllModules;
        private CheckedListBox ModuleList;
        private RadioButton ExcludeModules;
        private RadioButton IncludeModules;
        private CheckBox WhatIfPush;
        private CheckBox SkipFilesystemValidation;
        private TextBox EnvironmentName;
        private CheckBox PublishOnPush;
    }
}
