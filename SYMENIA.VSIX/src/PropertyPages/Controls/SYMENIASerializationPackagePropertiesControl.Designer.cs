namespace SYMENIA.VSIX.PropertyPages.Controls
{
    partial class SYMENIASerializationPackagePropertiesControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox PackageModules;
        private System.Windows.Forms.RadioButton IncludeAllModules;
        private System.Windows.Forms.CheckedListBox ModuleList;
        private System.Windows.Forms.RadioButton ExcludeModules;
        private System.Windows.Forms.RadioButton IncludeModules;
        private System.Windows.Forms.CheckBox BuildPackage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox PackageName;
        private System.Windows.Forms.TextBox OutputPath;
        private System.Windows.Forms.Label label2;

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
            this.PackageModules = new System.Windows.Forms.GroupBox();
            this.IncludeAllModules = new System.Windows.Forms.RadioButton();
            this.ModuleList = new System.Windows.Forms.CheckedListBox();
            this.ExcludeModules = new System.Windows.Forms.RadioButton();
            this.IncludeModules = new System.Windows.Forms.RadioButton();
            this.BuildPackage = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.PackageName = new System.Windows.Forms.TextBox();
            this.OutputPath = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.PackageModules.SuspendLayout();
            this.SuspendLayout();
            // 
            // PackageModules
            // 
            this.PackageModules.Controls.Add(this.IncludeAllModules);
            this.PackageModules.Controls.Add(this.ModuleList);
            this.PackageModules.Controls.Add(this.ExcludeModules);
            this.PackageModules.Controls.Add(this.IncludeModules);
            this.PackageModules.Location = new System.Drawing.Point(6, 83);
            this.PackageModules.Name = "PackageModules";
            this.PackageModules.Size = new System.Drawing.Size(627, 224);
            this.PackageModules.TabIndex = 5;
            this.PackageModules.TabStop = false;
            this.PackageModules.Text = "Package Modules";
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
            // BuildPackage
            // 
            this.BuildPackage.AutoSize = true;
            this.BuildPackage.Location = new System.Drawing.Point(6, 3);
            this.BuildPackage.Name = "BuildPackage";
            this.BuildPackage.Size = new System.Drawing.Size(223, 21);
            this.BuildPackage.TabIndex = 0;
            this.BuildPackage.Text = "&Build Serialized Items Package";
            this.BuildPackage.UseVisualStyleBackColor = true;
            this.BuildPackage.CheckedChanged += new System.EventHandler(this.BuildPackage_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "Package Name:";
            // 
            // PackageName
            // 
            this.PackageName.Location = new System.Drawing.Point(117, 30);
            this.PackageName.Name = "PackageName";
            this.PackageName.Size = new System.Drawing.Size(346, 22);
            this.PackageName.TabIndex = 2;
            this.PackageName.TextChanged += new System.EventHandler(this.PackageName_TextChanged);
            // 
            // OutputPath
            // 
            this.OutputPath.Location = new System.Drawing.Point(117, 58);
            this.OutputPath.Name = "OutputPath";
            this.OutputPath.Size = new System.Drawing.Size(232, 22);
            this.OutputPath.TabIndex = 4;
            this.OutputPath.TextChanged += new System.EventHandler(this.OutputPath_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "Output Path:";
            // 
            // SYMENIASerializationPackagePropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.OutputPath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.PackageName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PackageModules);
            this.Controls.Add(this.BuildPackage);
            this.Name = "SYMENIASerializationPackagePropertiesControl";
            this.Size = new System.Drawing.Size(644, 321);
            this.PackageModules.ResumeLayout(false);
            this.PackageModules.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
