/*
 * Runs a filing panel attached to an Outlook inspector, where the user picks a repository folder
 * for the current email and chooses whether to file the email and its attachments. The chosen
 * folder lives in the static targetFolder, so every instance of the panel shares it and it
 * outlives any one window. The constructor, the browse dialog and the recent-folders list all read
 * or write it. Before showing, the panel hides itself for mail already sent, and each time it
 * becomes visible it rebuilds the recent-folders list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NLog;
using LDOfficeCore.bean;
using LDOfficeCore.logic;
using LDOfficeCore.config;
using LDOfficeCore.form;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook;
using BelleLia.config;
using AddinExpress.OL;
using System.IO;
using Exception = System.Exception;
using BelleLia.Resources;
using System.Resources;

namespace BelleLia
{
    public partial class ADXOlForm2 : AddinExpress.OL.ADXOlForm
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private System.Windows.Forms.PictureBox logoPictureBox;
        /// <summary>
        /// Static, so a folder picked in one panel becomes the text the next constructed panel
        /// shows; it stays null until the user picks a folder.
        /// </summary>
        public static LDFolder targetFolder = null;
        private System.Windows.Forms.ComboBox comboBoxLastSaved;
        private System.Windows.Forms.Label labelFilingLocation;
        public System.Windows.Forms.Button browseButton;
        public System.Windows.Forms.TextBox textBoxSaveMailItemFolder;
        private System.Windows.Forms.Label labelFilingToolbar;
        public System.Windows.Forms.CheckBox checkBoxSaveMailItemFolder;
        public System.Windows.Forms.CheckBox checkBoxSaveMailAttachmentsFolder;
        private ResourceManager resources = null;

        public ADXOlForm2()
        {
            resources = null;
            components =null;
            InitializeComponent();

            // Texts
            resources = new ResourceManager(typeof(OutlookStrings));
            // Replaces the designer's literal texts with localized strings, so InitializeComponent
            // must run first to create the controls.
            labelFilingToolbar.Text =  resources.GetString("emailFilingToolbar");
            checkBoxSaveMailItemFolder.Text =  resources.GetString("fileThisEmail");
            labelFilingLocation.Text =  resources.GetString("selectFilingLocation");
            this.Text =  resources.GetString("saveInSolviVo");
            browseButton.Text =  resources.GetString("browse");
            checkBoxSaveMailAttachmentsFolder.Text =  resources.GetString("fileAttachments");

            // Initialize the target folder with the last saved (if exists)
            if (ADXOlForm2.targetFolder != null) textBoxSaveMailItemFolder.Text = ADXOlForm2.targetFolder.Path; else textBoxSaveMailItemFolder.Text = "";

            // Initialize a list with several recently used folders
            SetupLastSavedSelector();
        }

        private System.ComponentModel.IContainer components;

        private void SetupLastSavedSelector()
        {
            // Appends the cached folders in the reverse of the order GetItems returns them. The
            // combo shows each folder's Path and keeps its ID as the value. Items are only
            // appended, so any refill must clear the list first.
            IFolderCache cache = FolderCache.GetInstance(10);
            List<LDFolder> folders = cache.GetItems();
            folders.Reverse();
            comboBoxLastSaved.Items.AddRange(folders.ToArray());
            comboBoxLastSaved.DisplayMember = "Path";
            comboBoxLastSaved.ValueMember = "ID";
        }

        private void browseButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                using TreeForm f = getTreeBrowser();
                // Only an OK result changes anything.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    LDFolder folder = f.SelectionFolderForSave;

                    // The path is looked up again from the folder's ID before the folder is
                    // stored. An exception from the dialog or the lookup is logged and leaves
                    // targetFolder as it was.
                    folder.Path = GetFolderPath(folder.ID);
                    targetFolder = folder;

                    this.textBoxSaveMailItemFolder.Text = folder.Path;
                }
            }
            catch (Exception ex)
            {
                ADXOlForm2.log.Error(ex, "Error folder selection");
            }
        }

        /**
         * Get the path of the folderID
         */
        internal string GetFolderPath(long myFolderID)
        {
            // Builds a new DocumentLogic from the account in the preferences on every call.
            LDAccount acc = getAccount();
            DocumentLogic dl = new DocumentLogic(acc);
            return dl.getFolderPath(myFolderID);
        }


        /**
         * Initialize the TreeForm to browse SolviVo repository.
         */
        public TreeForm getTreeBrowser()
        {
            // startUp runs before the form is returned. The caller owns the form and must dispose
            // it, as browseButton_Click does with using.
            TreeForm tf = new TreeForm(getAccount());
            tf.startUp();
            return tf;
        }

        
        /**
         * Gets the account settings from the user preferences
         */
        public LDAccount getAccount()
        {
            OutlookConfigXML preferences = BelleLia.config.OutlookConfigXML.Instance;
            return preferences.getAccount();
        }

        private void logoPictureBox_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.docvendor.example/?source=outlookaddin");
        }

        /**
         * Displays only if it's not already been sent.
         */
        private void ADXOlForm2_ADXBeforeFormShow()
        {
            try
            {
                // Visibility changes only for mail items: sent mail hides the panel, unsent mail
                // shows it, and other item types leave it as it is. The COM reference is released
                // only for a mail item. Any failure, such as a missing inspector, is logged and
                // the panel keeps its current visibility.
                Outlook.Inspector inspector = this.InspectorObj as Outlook.Inspector;
                Outlook.MailItem mailItem = inspector.CurrentItem as Outlook.MailItem;

                if (mailItem != null)
                {
                    this.Visible = !mailItem.Sent;
                    OutlookUtil.ReleaseComObject(mailItem);
                }
            }
            catch (System.Exception ex)
            {
                ADXOlForm2.log.Error(ex, "Error ADXBeforeFormShow");
            }
        }

        private void comboBoxLastSaved_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Makes the picked recent folder the shared target and shows its path.
            LDFolder selectedFolder =(LDFolder)this.comboBoxLastSaved.SelectedItem;
            targetFolder = selectedFolder;
            this.textBoxSaveMailItemFolder.Text = selectedFolder.Path;
        }

        /**
         * Loads selector items and sets handlers to value update
         */
        private void ADXOlForm2_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // The handler is detached while the list is cleared and refilled, so the selection
                // reset caused by Items.Clear does not run the handler and replace targetFolder.
                // As a result the list is rebuilt from the cache every time the panel is shown.
                this.comboBoxLastSaved.SelectedIndexChanged -= new System.EventHandler(this.comboBoxLastSaved_SelectedIndexChanged);
                this.comboBoxLastSaved.Items.Clear();
                SetupLastSavedSelector();
                this.comboBoxLastSaved.SelectedIndexChanged += new System.EventHandler(this.comboBoxLastSaved_SelectedIndexChanged);
            }
        }

        private void checkBoxSaveMailAttachmentsFolder_CheckStateChanged(object sender, EventArgs e)
        {
            // Checking attachments forces email filing on, so attachments are never filed without
            // the email. The nested change fires the other handler, which finds the box checked
            // and does nothing, so the handlers do not loop.
            if (this.checkBoxSaveMailAttachmentsFolder.Checked)
            {
                this.checkBoxSaveMailItemFolder.Checked = true;
            }
        }

        private void checkBoxSaveMailItemFolder_CheckStateChanged(object sender, EventArgs e)
        {
            // Unchecking email forces attachments off; the attachments handler then sees an
            // unchecked box and stops.
            if (!this.checkBoxSaveMailItemFolder.Checked)
            {
                this.checkBoxSaveMailAttachmentsFolder.Checked = false;
            }
        }
    }
}
