namespace BelleLia
{
    partial class ADXOlForm2
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADXOlForm2));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.comboBoxLastSaved = new System.Windows.Forms.ComboBox();
            this.labelFilingLocation = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.textBoxSaveMailItemFolder = new System.Windows.Forms.TextBox();
            this.labelFilingToolbar = new System.Windows.Forms.Label();
            this.checkBoxSaveMailItemFolder = new System.Windows.Forms.CheckBox();
            this.checkBoxSaveMailAttachmentsFolder = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logoPictureBox
            //
            this.logoPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logoPictureBox.BackColor = System.Drawing.Color.White;
            this.logoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.logoPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(20, 12);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(277, 51);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logoPictureBox.TabIndex = 26;
            this.logoPictureBox.TabStop = false;
            this.logoPictureBox.Click += new System.EventHandler(this.logoPictureBox_Click);
            // 
            // comboBoxLastSaved
            // 
            this.comboBoxLastSaved.DropDownWidth = 193;
            this.comboBoxLastSaved.FormattingEnabled = true;
            this.comboBoxLastSaved.Location = new System.Drawing.Point(20, 238);
            this.comboBoxLastSaved.Name = "comboBoxLastSaved";
            this.comboBoxLastSaved.Size = new System.Drawing.Size(193, 25);
            this.comboBoxLastSaved.TabIndex = 33;
            this.comboBoxLastSaved.SelectedIndexChanged += new System.EventHandler(this.comboBoxLastSaved_SelectedIndexChanged);
            // 
            // labelFilingLocation
            // 
            this.labelFilingLocation.AutoSize = true;
            this.labelFilingLocation.Location = new System.Drawing.Point(20, 184);
            this.labelFilingLocation.Name = "labelFilingLocation";
            this.labelFilingLocation.Size = new System.Drawing.Size(182, 17);
            this.labelFilingLocation.TabIndex = 32;
            this.labelFilingLocation.Text = "Please select filing location:";
            // 
            // browseButton
            // 
            this.browseButton.AutoEllipsis = true;
            this.browseButton.Location = new System.Drawing.Point(222, 207);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 31;
            this.browseButton.Tag = "";
            this.browseButton.Text = "Browse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // textBoxSaveMailItemFolder
            // 
            this.textBoxSaveMailItemFolder.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxSaveMailItemFolder.ForeColor = System.Drawing.SystemColors.WindowText;
            this.textBoxSaveMailItemFolder.Location = new System.Drawing.Point(20, 207);
            this.textBoxSaveMailItemFolder.Name = "textBoxSaveMailItemFolder";
            this.textBoxSaveMailItemFolder.ReadOnly = true;
            this.textBoxSaveMailItemFolder.Size = new System.Drawing.Size(193, 23);
            this.textBoxSaveMailItemFolder.TabIndex = 30;
            // 
            // labelFilingToolbar
            // 
            this.labelFilingToolbar.AutoSize = true;
            this.labelFilingToolbar.Location = new System.Drawing.Point(19, 79);
            this.labelFilingToolbar.Name = "labelFilingToolbar";
            this.labelFilingToolbar.Size = new System.Drawing.Size(132, 17);
            this.labelFilingToolbar.TabIndex = 29;
            this.labelFilingToolbar.Text = "Email Filing Toolbar";
            // 
            // checkBoxSaveMailItemFolder
            // 
            this.checkBoxSaveMailItemFolder.AutoSize = true;
            this.checkBoxSaveMailItemFolder.Location = new System.Drawing.Point(20, 117);
            this.checkBoxSaveMailItemFolder.Name = "checkBoxSaveMailItemFolder";
            this.checkBoxSaveMailItemFolder.Size = new System.Drawing.Size(116, 21);
            this.checkBoxSaveMailItemFolder.TabIndex = 28;
            this.checkBoxSaveMailItemFolder.Text = "File this Email";
            this.checkBoxSaveMailItemFolder.UseVisualStyleBackColor = true;
            this.checkBoxSaveMailItemFolder.CheckStateChanged += new System.EventHandler(this.checkBoxSaveMailItemFolder_CheckStateChanged);
            // 
            // checkBoxSaveMailAttachmentsFolder
            // 
            this.checkBoxSaveMailAttachmentsFolder.AutoSize = true;
            this.checkBoxSaveMailAttachmentsFolder.Location = new System.Drawing.Point(20, 148);
            this.checkBoxSaveMailAttachmentsFolder.Name = "checkBoxSaveMailAttachmentsFolder";
            this.checkBoxSaveMailAttachmentsFolder.Size = new System.Drawing.Size(133, 21);
            this.checkBoxSaveMailAttachmentsFolder.TabIndex = 34;
            this.checkBoxSaveMailAttachmentsFolder.Text = "File attachments";
            this.checkBoxSaveMailAttachmentsFolder.UseVisualStyleBackColor = true;
            this.checkBoxSaveMailAttachmentsFolder.CheckStateChanged += new System.EventHandler(this.checkBoxSaveMailAttachmentsFolder_CheckStateChanged);
            // 
            // ADXOlForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.ClientSize = new System.Drawing.Size(315, 300);
            this.Controls.Add(this.checkBoxSaveMailAttachmentsFolder);
            this.Controls.Add(this.comboBoxLastSaved);
            this.Controls.Add(this.labelFilingLocation);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.textBoxSaveMailItemFolder);
            this.Controls.Add(this.labelFilingToolbar);
            this.Controls.Add(this.checkBoxSaveMailItemFolder);
            this.Controls.Add(this.logoPictureBox);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ADXOlForm2";
            this.Text = "ADXOlForm2";
            this.ADXBeforeFormShow += new AddinExpress.OL.ADXOlForm.BeforeFormShow_EventHandler(this.ADXOlForm2_ADXBeforeFormShow);
            this.VisibleChanged += new System.EventHandler(this.ADXOlForm2_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
