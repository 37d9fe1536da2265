/*
 * Asks where on the server to save, under which title, and what to save. The caller sets
 * defaultFolderID and calls computeDefaultFolderPath to aim at that folder and display its server
 * path; Browse opens a TreeForm and, on OK, replaces the target. After the dialog closes, the
 * caller reads targetFolderID, DocumentTitle and saveMode; SetWhatToSaveGB shows or hides the mode
 * choice.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using BelleLia.config;
using LDOfficeCore.bean;
using LDOfficeCore.form;
using LDOfficeCore.logic;
using NLog;

namespace BelleLia.form {
    /// <summary>
    /// Asks where on the server to save, under which title and, for the context menu, what to save.
    /// </summary>
    public class SaveInForm : Form {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private ResourceManager resources = new ResourceManager(typeof(BelleLia.Resources.OutlookStrings));
        /// <summary>
        /// The box is read-only, so the folder changes only through Browse or
        /// computeDefaultFolderPath, keeping the text in step with targetFolderID.
        /// </summary>
        private TextBox textBoxFolder = new TextBox { Location = new Point(12, 28), Width = 270, ReadOnly = true };
        private TextBox textBoxTitle = new TextBox { Location = new Point(12, 76), Width = 350 };
        private GroupBox groupBoxWhatToSave = new GroupBox { Location = new Point(12, 108), Size = new Size(350, 50) };
        /// <summary>
        /// E-mails is checked at the start, so saveMode is 0 unless the user picks another option.
        /// </summary>
        private RadioButton radioEmails = new RadioButton { Location = new Point(8, 18), Checked = true, AutoSize = true };
        private RadioButton radioAttachments = new RadioButton { Location = new Point(120, 18), AutoSize = true };
        private RadioButton radioBoth = new RadioButton { Location = new Point(240, 18), AutoSize = true };

        /// <summary>
        /// An input that the caller sets before calling computeDefaultFolderPath.
        /// </summary>
        public long defaultFolderID;
        /// <summary>
        /// The folder chosen for saving, read after the dialog closes.
        /// </summary>
        public long targetFolderID;

        public SaveInForm() {
            ClientSize = new Size(374, 204);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button browse = new Button { Text = resources.GetString("browse"), Location = new Point(288, 26) };
            Button ok = new Button { Text = resources.GetString("accept"), DialogResult = DialogResult.OK, Location = new Point(206, 170) };
            Button cancel = new Button { Text = resources.GetString("cancel"), DialogResult = DialogResult.Cancel, Location = new Point(287, 170) };
            radioEmails.Text = resources.GetString("emailsOnly");
            radioAttachments.Text = resources.GetString("attachmentsOnly");
            radioBoth.Text = resources.GetString("bothEmailAndAttachments");
            groupBoxWhatToSave.Text = resources.GetString("whatWeSave");
            groupBoxWhatToSave.Controls.AddRange(new Control[] { radioEmails, radioAttachments, radioBoth });
            Controls.AddRange(new Control[] {
                new Label { Text = resources.GetString("folder"), Location = new Point(12, 8), AutoSize = true }, textBoxFolder, browse,
                new Label { Text = resources.GetString("documentTitle"), Location = new Point(12, 56), AutoSize = true }, textBoxTitle,
                groupBoxWhatToSave, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            browse.Click += browse_Click;
        }

        /// <summary>Prefills the document title; null leaves it empty.</summary>
        public string firstMailSubject {
            // Shares textBoxTitle with DocumentTitle, so this value is the initial title that the
            // user may edit.
            get { return textBoxTitle.Text; }
            set { textBoxTitle.Text = value ?? ""; }
        }

        public string DocumentTitle {
            get { return textBoxTitle.Text; }
        }

        /// <summary>0 saves the e-mails, 1 their attachments, 2 both.</summary>
        public int saveMode {
            // For example, with Both checked this returns 2, and with only E-mails checked it
            // returns 0.
            get { return radioAttachments.Checked ? 1 : radioBoth.Checked ? 2 : 0; }
        }

        public void SetWhatToSaveGB(bool visible) {
            groupBoxWhatToSave.Visible = visible;
            // Resets to e-mails on every call, so a hidden group leaves saveMode at 0.
            radioEmails.Checked = true;
        }

        /// <summary>Targets the default folder and shows the path the server gives for it.</summary>
        public void computeDefaultFolderPath() {
            // The target is set before the server call, so it stays the default folder even when
            // the path lookup fails.
            targetFolderID = defaultFolderID;
            try {
                textBoxFolder.Text = new DocumentLogic(OutlookConfigXML.Instance.getAccount()).getFolderPath(defaultFolderID);
            }
            catch (Exception e) {
                log.Warn(e, "Default folder path not available");
                // The fallback shows the configured folder name instead of a server path; the
                // target is unchanged.
                textBoxFolder.Text = OutlookConfigXML.Instance.SolvivoFolder;
            }
        }

        private void browse_Click(object sender, EventArgs e) {
            try {
                LDAccount account = OutlookConfigXML.Instance.getAccount();
                TreeForm treeForm = new TreeForm(account);
                // Loading the tree here means server errors are reported by the catch below.
                treeForm.startUp();
                if (treeForm.ShowDialog() == DialogResult.OK && treeForm.SelectionFolderForSave != null) {
                    targetFolderID = treeForm.SelectionFolderForSave.ID;
                    // The ID is set before the path lookup, so if the lookup throws, the target
                    // changes while the displayed path stays the old one.
                    textBoxFolder.Text = new DocumentLogic(account).getFolderPath(targetFolderID);
                }
            }
            catch (Exception ex) {
                log.Error(ex, "Error folder selection");
                // Shows the error to the user; an error raised before a folder is chosen leaves
                // targetFolderID unchanged.
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
