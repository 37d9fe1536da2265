/*
 * Shows a Windows Forms dialog for editing the Outlook add-in's server connection settings, which
 * are kept in the OutlookConfigXML singleton. The constructor builds the controls, sets label text
 * from the OutlookStrings resources, fills the language list and then loads the saved values. The
 * folder pickers, the Test button and the OK button each build a fresh LDAccount from the host and
 * API key boxes and query the server through DocumentLogic. OK writes and saves the configuration
 * only after the input is valid and the server reports the feature enabled. Otherwise it sets
 * DialogResult back to None, which keeps the dialog open.
 */
using LDOfficeCore.bean;
using LDOfficeCore.form;
using LDOfficeCore.LDSystem;
using LDOfficeCore.logic;
using BelleLia.config;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.ComponentModel;


namespace BelleLia.form {
    public class OutlookConfigurationForm : Form {
        private Button buttonCancel;
        private Label labelURL;
        private Label labelApiKey;
        private TextBox textBoxApiKey;
        private TextBox textBoxHost;
        private Button buttonOK;
        private Label labelFolder;
        private TextBox textBoxFolder;
        private Label labelLanguage;
        private ComboBox comboBoxLanguage;
        private TextBox textBoxTitleComposition;
        private Label labelTitleComposition;
        private CheckBox checkTitleComposition;
        private Label labelWatchedFolder;
        private TextBox textBoxWatchedFolder;
        /// <summary>
        /// ID of the folder shown in textBoxFolder. It is loaded from the config, replaced by the
        /// tree picker, exposed through FolderID and saved on accept.
        /// </summary>
        private long folderIDLong;
        /// <summary>
        /// ID of the watched folder shown in textBoxWatchedFolder. It follows the same path as
        /// folderIDLong.
        /// </summary>
        private long wfolderIDLong;
        private ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        private CheckBox checkAttachmentSelection;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button buttonTest;

        /// <summary>
        /// Created in the constructor. Every localized message box looks up its text here.
        /// </summary>
        System.Resources.ResourceManager resources = null;


        /// <summary>
        /// Item type for the language combo box. The combo shows Display because its DisplayMember
        /// is "Display", and it treats Value as the item's value.
        /// </summary>
        public class Locale {

            private String name;

            private String code;

            public Locale() { }

            public Locale(String nameLanguage, String codeLanguage) {
                Display = nameLanguage;
                Value = codeLanguage;
            }

            public String Display {
                get {
                    return this.name;
                }
                set {
                    this.name = value;
                }
            }

            public String Value {
                get {
                    return this.code;
                }
                set {
                    this.code = value;
                }
            }

            /// <summary>
            /// Returns the language code, not the display name.
            /// </summary>
            public override String ToString() {
                return code;
            }
        }

        /// <summary>
        /// The order matters. InitializeComponent must run first so the controls exist.
        /// SetupLanguageSelector must run before UpdateInterfaceWithSavedSettings, because the
        /// saved language is found by searching the combo's items, which are empty until then.
        /// Labels not set here keep their designer text.
        /// </summary>
        public OutlookConfigurationForm() {

            InitializeComponent();
            resources = new System.Resources.ResourceManager(typeof(BelleLia.Resources.OutlookStrings));
            this.Text = resources.GetString("configuration");
            buttonOK.Text = resources.GetString("accept");
            buttonCancel.Text = resources.GetString("cancel");
            labelURL.Text = resources.GetString("URL");
            labelApiKey.Text = resources.GetString("apiKey");
            labelFolder.Text = resources.GetString("folder");
            labelLanguage.Text = resources.GetString("language");
            checkTitleComposition.Text = resources.GetString("enableAutomaticTitleComposition");
            checkAttachmentSelection.Text = resources.GetString("enableAttachmentSelection");

            this.SetupLanguageSelector();
            this.UpdateInterfaceWithSavedSettings();
        }

        /// <summary>
        /// Copies each saved value into its control, including the two folder IDs, which have no
        /// control of their own.
        /// </summary>
        private void UpdateInterfaceWithSavedSettings() {
            OutlookConfigXML config = OutlookConfigXML.Instance;
            this.textBoxHost.Text = config.Uri;
            this.textBoxApiKey.Text = config.ApiKey;
            this.textBoxFolder.Text = config.SolvivoFolder;
            this.textBoxWatchedFolder.Text = config.SolvivoWFolder;
            this.folderIDLong = config.FolderID;
            this.wfolderIDLong = config.WFolderID;

            this.checkTitleComposition.Checked = config.TitleCompEnabled;
            this.textBoxTitleComposition.Text = config.TitleCompSchema;

            this.checkAttachmentSelection.Checked = config.AttachmentSelectionEnabled;

            // If no language is saved, or the saved code matches no item, the English default
            // picked by SetupLanguageSelector stays selected.
            if (!String.IsNullOrEmpty(config.Language)) {
                foreach (Locale item in comboBoxLanguage.Items) {
                    if (item.Value == config.Language) {
                        this.comboBoxLanguage.SelectedItem = item;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Designer layout. It is an eight-row table with 40-pixel rows and a 150-pixel label
        /// column, above a bottom panel holding OK, Test and Cancel. OK carries DialogResult.OK, so
        /// the dialog closes after its handler unless the handler resets the result. Both folder
        /// boxes are read-only and share textBoxFolder_Click.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            buttonOK = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            labelURL = new System.Windows.Forms.Label();
            labelApiKey = new System.Windows.Forms.Label();
            textBoxHost = new System.Windows.Forms.TextBox();
            textBoxApiKey = new System.Windows.Forms.TextBox();
            labelFolder = new System.Windows.Forms.Label();
            textBoxFolder = new System.Windows.Forms.TextBox();
            labelLanguage = new System.Windows.Forms.Label();
            comboBoxLanguage = new System.Windows.Forms.ComboBox();
            textBoxTitleComposition = new System.Windows.Forms.TextBox();
            labelTitleComposition = new System.Windows.Forms.Label();
            checkTitleComposition = new System.Windows.Forms.CheckBox();
            labelWatchedFolder = new System.Windows.Forms.Label();
            textBoxWatchedFolder = new System.Windows.Forms.TextBox();
            toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            checkAttachmentSelection = new System.Windows.Forms.CheckBox();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            panel1 = new System.Windows.Forms.Panel();
            buttonTest = new System.Windows.Forms.Button();
            tableLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.AutoSize = true;
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(143, 29);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 30);
            buttonOK.TabIndex = 7;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.AutoSize = true;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(340, 29);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 30);
            buttonCancel.TabIndex = 8;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelURL
            // 
            labelURL.AutoSize = true;
            labelURL.Location = new System.Drawing.Point(20, 10);
            labelURL.Margin = new System.Windows.Forms.Padding(20, 10, 0, 0);
            labelURL.Name = "labelURL";
            labelURL.Size = new System.Drawing.Size(92, 20);
            labelURL.TabIndex = 2;
            labelURL.Text = "Server URL";
            // 
            // labelApiKey
            // 
            labelApiKey.AutoSize = true;
            labelApiKey.Location = new System.Drawing.Point(20, 50);
            labelApiKey.Margin = new System.Windows.Forms.Padding(20, 10, 3, 0);
            labelApiKey.Name = "labelApiKey";
            labelApiKey.Size = new System.Drawing.Size(83, 20);
            labelApiKey.TabIndex = 4;
            labelApiKey.Text = "API Key";
            // 
            // textBoxHost
            // 
            textBoxHost.Location = new System.Drawing.Point(153, 3);
            textBoxHost.Name = "textBoxHost";
            textBoxHost.Size = new System.Drawing.Size(273, 26);
            textBoxHost.TabIndex = 0;
            // 
            // textBoxApiKey
            // 
            textBoxApiKey.Location = new System.Drawing.Point(153, 43);
            textBoxApiKey.Name = "textBoxApiKey";
            textBoxApiKey.PasswordChar = '*';
            textBoxApiKey.Size = new System.Drawing.Size(165, 26);
            textBoxApiKey.TabIndex = 1;
            // 
            // labelFolder
            // 
            labelFolder.AutoSize = true;
            labelFolder.Location = new System.Drawing.Point(20, 130);
            labelFolder.Margin = new System.Windows.Forms.Padding(20, 10, 3, 0);
            labelFolder.Name = "labelFolder";
            labelFolder.Size = new System.Drawing.Size(54, 20);
            labelFolder.TabIndex = 8;
            labelFolder.Text = "Folder";
            // 
            // textBoxFolder
            // 
            textBoxFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxFolder.Location = new System.Drawing.Point(153, 123);
            textBoxFolder.Name = "textBoxFolder";
            textBoxFolder.ReadOnly = true;
            textBoxFolder.Size = new System.Drawing.Size(283, 26);
            textBoxFolder.TabIndex = 3;
            textBoxFolder.Click += new System.EventHandler(this.textBoxFolder_Click);
            // 
            // labelLanguage
            // 
            labelLanguage.AutoSize = true;
            labelLanguage.Location = new System.Drawing.Point(20, 170);
            labelLanguage.Margin = new System.Windows.Forms.Padding(20, 10, 3, 0);
            labelLanguage.Name = "labelLanguage";
            labelLanguage.Size = new System.Drawing.Size(81, 20);
            labelLanguage.TabIndex = 10;
            labelLanguage.Text = "Language";
            // 
            // comboBoxLanguage
            // 
            comboBoxLanguage.DisplayMember = "Display";
            comboBoxLanguage.FormattingEnabled = true;
            comboBoxLanguage.Location = new System.Drawing.Point(153, 163);
            comboBoxLanguage.Name = "comboBoxLanguage";
            comboBoxLanguage.Size = new System.Drawing.Size(121, 28);
            comboBoxLanguage.TabIndex = 4;
            comboBoxLanguage.ValueMember = "Value";
            // 
            // textBoxTitleComposition
            // 
            textBoxTitleComposition.Location = new System.Drawing.Point(153, 243);
            textBoxTitleComposition.Name = "textBoxTitleComposition";
            textBoxTitleComposition.Size = new System.Drawing.Size(273, 26);
            textBoxTitleComposition.TabIndex = 6;
            textBoxTitleComposition.Text = "{sender} {from} {subject} {date} {time}";
            // 
            // labelTitleComposition
            // 
            labelTitleComposition.AutoSize = true;
            labelTitleComposition.Location = new System.Drawing.Point(20, 250);
            labelTitleComposition.Margin = new System.Windows.Forms.Padding(20, 10, 3, 0);
            labelTitleComposition.Name = "labelTitleComposition";
            labelTitleComposition.Size = new System.Drawing.Size(98, 20);
            labelTitleComposition.TabIndex = 12;
            labelTitleComposition.Text = "Title schema";
            // 
            // checkTitleComposition
            // 
            checkTitleComposition.AutoSize = true;
            checkTitleComposition.Location = new System.Drawing.Point(153, 203);
            checkTitleComposition.Name = "checkTitleComposition";
            checkTitleComposition.Size = new System.Drawing.Size(277, 24);
            checkTitleComposition.TabIndex = 5;
            checkTitleComposition.Text = "Enable automatic title composition";
            checkTitleComposition.UseVisualStyleBackColor = true;
            // 
            // labelWatchedFolder
            // 
            labelWatchedFolder.AutoEllipsis = true;
            labelWatchedFolder.Location = new System.Drawing.Point(20, 290);
            labelWatchedFolder.Margin = new System.Windows.Forms.Padding(20, 10, 3, 0);
            labelWatchedFolder.Name = "labelWatchedFolder";
            labelWatchedFolder.Size = new System.Drawing.Size(98, 17);
            labelWatchedFolder.TabIndex = 8;
            labelWatchedFolder.Text = "WFldr target";
            this.toolTip1.SetToolTip(labelWatchedFolder, "Watched Folder destination in SolviVo ");
            // 
            // textBoxWatchedFolder
            // 
            textBoxWatchedFolder.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxWatchedFolder.Location = new System.Drawing.Point(153, 283);
            textBoxWatchedFolder.Name = "textBoxWatchedFolder";
            textBoxWatchedFolder.ReadOnly = true;
            textBoxWatchedFolder.Size = new System.Drawing.Size(283, 26);
            textBoxWatchedFolder.TabIndex = 3;
            textBoxWatchedFolder.Click += new System.EventHandler(this.textBoxFolder_Click);
            // 
            // checkAttachmentSelection
            // 
            checkAttachmentSelection.AutoSize = true;
            checkAttachmentSelection.Location = new System.Drawing.Point(153, 323);
            checkAttachmentSelection.Name = "checkAttachmentSelection";
            checkAttachmentSelection.Size = new System.Drawing.Size(237, 24);
            checkAttachmentSelection.TabIndex = 13;
            checkAttachmentSelection.Text = "Enable attachment selection";
            checkAttachmentSelection.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.Controls.Add(this.labelURL, 0, 0);
            tableLayoutPanel1.Controls.Add(this.textBoxHost, 1, 0);
            tableLayoutPanel1.Controls.Add(this.textBoxApiKey, 1, 1);
            tableLayoutPanel1.Controls.Add(this.labelApiKey, 0, 1);
            tableLayoutPanel1.Controls.Add(this.labelTitleComposition, 0, 5);
            tableLayoutPanel1.Controls.Add(this.checkAttachmentSelection, 1, 7);
            tableLayoutPanel1.Controls.Add(this.textBoxTitleComposition, 1, 5);
            tableLayoutPanel1.Controls.Add(this.labelLanguage, 0, 3);
            tableLayoutPanel1.Controls.Add(this.checkTitleComposition, 1, 4);
            tableLayoutPanel1.Controls.Add(this.textBoxWatchedFolder, 1, 6);
            tableLayoutPanel1.Controls.Add(this.textBoxFolder, 1, 2);
            tableLayoutPanel1.Controls.Add(this.comboBoxLanguage, 1, 3);
            tableLayoutPanel1.Controls.Add(this.labelWatchedFolder, 0, 6);
            tableLayoutPanel1.Controls.Add(this.labelFolder, 0, 2);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 8;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tableLayoutPanel1.Size = new System.Drawing.Size(439, 431);
            tableLayoutPanel1.TabIndex = 14;
            // 
            // panel1
            // 
            panel1.Controls.Add(buttonTest);
            panel1.Controls.Add(buttonCancel);
            panel1.Controls.Add(buttonOK);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(0, 348);
            panel1.MaximumSize = new System.Drawing.Size(1920, 83);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(439, 83);
            panel1.TabIndex = 15;
            // 
            // buttonTest
            // 
            buttonTest.AutoSize = true;
            buttonTest.Location = new System.Drawing.Point(243, 29);
            buttonTest.Name = "buttonTest";
            buttonTest.Size = new System.Drawing.Size(75, 30);
            buttonTest.TabIndex = 15;
            buttonTest.Text = "Test";
            buttonTest.UseVisualStyleBackColor = true;
            buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // OutlookConfigurationForm
            // 
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(439, 431);
            this.Controls.Add(panel1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutlookConfigurationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configuration";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Only logs. The button's DialogResult.Cancel closes the dialog without touching the
        /// config.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e) {
            log.Debug("buttonCancel_Click");
        }

        private void buttonAccept_Click(object sender, EventArgs e) {
            if (!this.validateConnectionSettings()) {
                // Without this reset, the OK button's DialogResult would close the form even
                // though the input was rejected.
                this.DialogResult = DialogResult.None;
            } else {
                LDAccount account = this.calculateAccount();
                DocumentLogic dl = new DocumentLogic(account);
                // A server that reports the feature disabled blocks saving. The warning comes from
                // CheckOfficeClientFeatureEnabled.
                if (!CheckOfficeClientFeatureEnabled(dl)) {
                    this.DialogResult = DialogResult.None;
                } else {

                    OutlookConfigXML config = OutlookConfigXML.Instance;
                    config.Uri = this.textBoxHost.Text;
                    config.ApiKey = this.textBoxApiKey.Text;
                    config.SolvivoFolder = this.textBoxFolder.Text;
                    config.SolvivoWFolder = this.textBoxWatchedFolder.Text;
                    config.FolderID = this.FolderID;
                    config.WFolderID = this.WFolderID;
                    Locale selectedLocale = (Locale)this.comboBoxLanguage.SelectedItem;
                    // Stores the code rather than the display name, so that the next
                    // UpdateInterfaceWithSavedSettings can match it against Locale.Value.
                    config.Language = selectedLocale.Value;

                    config.TitleCompEnabled = this.checkTitleComposition.Checked;
                    config.TitleCompSchema = this.textBoxTitleComposition.Text;

                    config.AttachmentSelectionEnabled = this.checkAttachmentSelection.Checked;

                    config.Save();

                    LDAccount ldaccount = this.calculateAccount();
                    // Hands an account built from the just-saved host and key to SessionManager.
                    SessionManager.GetInstance(ldaccount);

                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        public long FolderID {
            get {
                return this.folderIDLong;
            }
            set {
                this.folderIDLong = value;
            }
        }

        public long WFolderID {
            get {
                return this.wfolderIDLong;
            }
            set {
                this.wfolderIDLong = value;
            }
        }

        /// <summary>
        /// Shared click handler for both read-only folder boxes. The URL and key are validated and
        /// the server is contacted first, so the tree picker opens only against a reachable server.
        /// Each of those steps shows its own message before returning.
        /// </summary>
        private void textBoxFolder_Click(object sender, EventArgs e) {
            if (!this.validateConnectionSettings()) return;
            if (!this.testConnection()) return;
            try {
                using TreeForm treeForm = this.getTreeForm();
                if (treeForm.ShowDialog() == DialogResult.OK) {
                    LDFolder folder = treeForm.SelectionFolderForSave;
                    var txtBox = (TextBox)sender;
                    // The sender's Name decides which ID and box are updated. Any box other than
                    // "textBoxFolder", which here means textBoxWatchedFolder, sets the watched
                    // folder.
                    if (txtBox.Name == "textBoxFolder") {
                        this.FolderID = folder.ID;
                        // The box shows the server's path for the chosen ID, which takes another
                        // server call.
                        this.textBoxFolder.Text = this.GetFolderPath(folder.ID);
                    } else {
                        this.WFolderID = folder.ID;
                        this.textBoxWatchedFolder.Text = this.GetFolderPath(folder.ID);
                    }
                }
            }
            catch (Exception ex) {
                // Errors from the picker or the path lookup are logged and shown as a warning. The
                // dialog stays open.
                log.Error(ex, "Error folder selection");
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Returns false both when the server reports failure and when the call throws. The user
        /// sees the same message in either case.
        /// </summary>
        private bool testConnection() {
            try {
                LDOfficeCore.bean.LDAccount ld = this.calculateAccount();
                LDOfficeCore.logic.DocumentLogic dl = new LDOfficeCore.logic.DocumentLogic(ld);
                if (!dl.testConnection()) {
                    MessageBox.Show(resources.GetString("connectionFailed"), resources.GetString("testConnectionFailed"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            catch (Exception) {
                MessageBox.Show(resources.GetString("connectionFailed"), resources.GetString("testConnectionFailed"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the current text of the host and key boxes, not the saved config.
        /// </summary>
        internal string GetFolderPath(long myFolderID) {
            // ask the folder path from the server        
            LDOfficeCore.bean.LDAccount ld = this.calculateAccount();
            LDOfficeCore.logic.DocumentLogic dl = new LDOfficeCore.logic.DocumentLogic(ld);
            return dl.getFolderPath(myFolderID);
        }

        /// <summary>
        /// Checks in order: the host is non-empty, the host parses as an absolute URI, and the API
        /// key is non-empty. The first failure shows its message and returns false. For example,
        /// "docs/api" is non-empty but is a relative string, so new Uri throws and the invalid-URL
        /// message appears. The scheme is not checked.
        /// </summary>
        private bool validateConnectionSettings() {
            if (String.IsNullOrEmpty(this.textBoxHost.Text)) {
                MessageBox.Show(resources.GetString("mustEnterConnectionUrl"), resources.GetString("invalidInput"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            try {
                new Uri(this.textBoxHost.Text);
            }
            catch (Exception) {
                MessageBox.Show(resources.GetString("invalidConnectionUrl"), resources.GetString("invalidInput"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            if (String.IsNullOrEmpty(this.textBoxApiKey.Text)) {
                MessageBox.Show(resources.GetString("apiKeyRequired"), resources.GetString("invalidInput"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Built from whatever is typed at the moment, so unsaved edits are used.
        /// </summary>
        private LDOfficeCore.bean.LDAccount calculateAccount() {
            LDOfficeCore.bean.LDAccount ld = new LDOfficeCore.bean.LDAccount();
            ld.Uri = this.textBoxHost.Text;
            ld.ApiKey = this.textBoxApiKey.Text;
            return ld;
        }

        /// <summary>
        /// startUp runs before the form is returned. The caller disposes it through its using
        /// declaration.
        /// </summary>
        private TreeForm getTreeForm() {
            LDOfficeCore.bean.LDAccount ld = this.calculateAccount();
            TreeForm tf = new TreeForm(ld);
            tf.startUp();
            return tf;
        }

        private void SetupLanguageSelector() {

            // The codes are stored in Locale.Value and saved as the configured language.
            List<Locale> langs = new List<Locale>{
                new Locale("Arabic", "ar"),
                new Locale("Bulgarian", "bg"),
                new Locale("Brazilian", "pt_BR"),
                new Locale("Chinese", "zh"),
                new Locale("Czech", "cs"),
                new Locale("Danish", "da"),
                new Locale("Dutch", "nl"),
                new Locale("English", "en"),
                new Locale("French", "fr"),
                new Locale("German", "de"),
                new Locale("Greek", "el"),
                new Locale("Hebrew", "iw"),
                new Locale("Hungarian", "hu"),
                new Locale("Italian", "it"),
                new Locale("Japanese", "ja"),
                new Locale("Korean", "ko"),
                new Locale("Norwegian", "no"),
                new Locale("Portuguese", "pt"),
                new Locale("Russian", "ru"),
                new Locale("Spanish", "es"),
                new Locale("Swedish", "sv"),
                new Locale("Turkish", "tr")
            };

            // Sorts by display name, so Arabic comes first and Brazilian precedes Bulgarian.
            langs.Sort(
                delegate (Locale x, Locale y) {
                    return string.Compare(x.Display, y.Display);
                });

            this.comboBoxLanguage.Items.AddRange(langs.ToArray());

            // Fallback selection in case no entry has the code "en".
            this.comboBoxLanguage.SelectedIndex = 0;

            foreach (Locale item in comboBoxLanguage.Items) {
                if (item.Value == "en") {
                    this.comboBoxLanguage.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// The finally block restores the normal cursor even when validation returns early or the
        /// test throws.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e) {
            this.Cursor = Cursors.WaitCursor;
            try {
                if (!this.validateConnectionSettings())
                    return;

                this.TestConfiguration();
            }
            finally {
                this.Cursor = Cursors.Default;
            }
        }

        private void TestConfiguration() {
            try {
                LDAccount ldaccount = this.calculateAccount();
                DocumentLogic dl = new DocumentLogic(ldaccount);

                if (dl.testConnection()) {

                    // When the feature is disabled, the warning has already been shown, so no
                    // success message follows.
                    if (!CheckOfficeClientFeatureEnabled(dl))
                        return;

                    WSSystemInfo sysInfo = dl.GetSystemInfo();
                    // Appends the server's release from GetSystemInfo to the success message.
                    string sysInfoMsg = $"SolviVo {sysInfo.release}";
                    string newLine = System.Environment.NewLine;

                    MessageBox.Show(
                        resources.GetString("ConnectionEstablished") +
                        newLine + newLine + sysInfoMsg);
                } else {
                    MessageBox.Show(resources.GetString("connectionFailed"),
                        resources.GetString("connectionFailedTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex) {
                // Any exception gets the same message as a refused connection. Details go only to
                // the debug log.
                MessageBox.Show(resources.GetString("connectionFailed"),
                    resources.GetString("connectionFailedTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                log.Debug(ex, "Exception in TestConfiguration");
            }
        }

        /// <summary>
        /// Returns the server's feature flag and shows a warning when it is false. Both the accept
        /// and test paths rely on this.
        /// </summary>
        private bool CheckOfficeClientFeatureEnabled(DocumentLogic dl) {
            if (!dl.CheckFeatureEnabled()) {
                MessageBox.Show(resources.GetString("FeatureCheckFailedMessage"),
                                resources.GetString("Warning"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        public bool isGoodConnection = false;

        /// <summary>
        /// One static NLog logger shared by all instances of the form.
        /// </summary>
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
