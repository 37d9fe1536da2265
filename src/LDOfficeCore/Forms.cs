/*
 * Provides dialogs built on DocumentLogic and LDProxy2. TreeForm loads the whole folder tree when
 * startUp is called, which must happen before the dialog is shown or the tree is empty; selecting
 * a node records its folder and then calls the FolderSelected hook. ExplorerForm overrides that
 * hook to list the selected folder's documents with checkboxes and returns the checked IDs, along
 * with two option checkboxes on the button panel. InputForm returns one line of text, and
 * LDAboutBox shows the assembly's name and version.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LDOfficeCore.bean;
using LDOfficeCore.logic;

namespace LDOfficeCore.form
{
    /// <summary>The server's folder tree; OK gives the selected folder.</summary>
    public class TreeForm : Form
    {
        /// <summary>
        /// HideSelection false keeps the selected node highlighted when focus moves to the buttons.
        /// </summary>
        protected readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        protected readonly Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
        protected readonly Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(8, 8) };
        protected readonly DocumentLogic logic;

        public TreeForm(LDAccount account)
        {
            logic = new DocumentLogic(account);
            Text = "Folders";
            Size = new Size(420, 480);
            StartPosition = FormStartPosition.CenterParent;
            // OK stays disabled until a node is selected, so in the base dialog OK can't close the
            // form without a folder.
            ok.Enabled = false;
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(96, 8) };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            Controls.Add(tree);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            // The cast relies on every node's Tag being the LDFolder set by Load; the selection is
            // stored before the hook runs, so overrides can read it.
            tree.AfterSelect += (s, e) => { ok.Enabled = true; SelectionFolderForSave = (LDFolder)e.Node.Tag; FolderSelected(SelectionFolderForSave); };
        }

        /// <summary>The folder selected last; kept, as the tree drops its selection when the dialog closes.</summary>
        public LDFolder SelectionFolderForSave { get; private set; }

        /// <summary>Loads the whole folder tree from the server.</summary>
        public void startUp()
        {
            // Clearing first lets startUp run again without duplicating nodes.
            tree.Nodes.Clear();
            LDFolder root = logic.getRootFolder();
            // The whole tree is loaded up front, with one server call for the root and one per
            // folder for its children.
            tree.Nodes.Add(Load(root));
            tree.ExpandAll();
        }

        /// <summary>
        /// Recurses depth-first: each node holds its LDFolder in Tag, and its children come from
        /// one getChildFolders call per folder.
        /// </summary>
        private TreeNode Load(LDFolder folder)
        {
            TreeNode node = new TreeNode(folder.Path) { Tag = folder };
            foreach (LDFolder child in logic.getChildFolders(folder.ID))
                node.Nodes.Add(Load(child));
            return node;
        }

        /// <summary>
        /// Does nothing in the base dialog; subclasses react to a selection here.
        /// </summary>
        protected virtual void FolderSelected(LDFolder folder) { }
    }

    /// <summary>Browses the server's documents; OK gives the checked ones.</summary>
    public class ExplorerForm : TreeForm
    {
        private readonly ListView documents = new ListView { Dock = DockStyle.Right, Width = 300, View = View.List, CheckBoxes = true };
        private readonly LDProxy2 proxy;
        public CheckBox checkBoxAttachPDFConversion = new CheckBox { Text = "PDF", Location = new Point(184, 10), AutoSize = true };
        public CheckBox checkBoxInserDownloadTicket = new CheckBox { Text = "Download link", Location = new Point(250, 10), AutoSize = true };

        public ExplorerForm(LDAccount account) : base(account)
        {
            Account = account;
            proxy = new LDProxy2(account);
            Size = new Size(720, 480);
            Controls.Add(documents);
            // After these two calls the tree is on top of the z-order, so it is docked last and
            // fills the space left by the button panel and the 300-pixel document list.
            documents.BringToFront();
            tree.BringToFront();
            // The option checkboxes sit on the button panel, to the right of OK and Cancel.
            buttons.Controls.AddRange(new Control[] { checkBoxAttachPDFConversion, checkBoxInserDownloadTicket });
            // Unlike the base dialog, OK works at once, because the result here is the checked
            // documents, which may be none.
            ok.Enabled = true;
        }

        public LDAccount Account { get; private set; }

        public long[] SelectionForOpen
        {
            get
            {
                List<long> ids = new List<long>();
                // Only the current folder's items exist, because FolderSelected clears the list
                // each time; documents checked in a previously selected folder are not returned.
                foreach (ListViewItem item in documents.CheckedItems)
                    ids.Add((long)item.Tag);
                // Returns an empty array when nothing is checked.
                return ids.ToArray();
            }
        }

        protected override void FolderSelected(LDFolder folder)
        {
            documents.Items.Clear();
            // Each selection costs one listDocuments call; Tag holds the ID as a long, which
            // SelectionForOpen unboxes.
            foreach (LDDocument doc in proxy.listDocuments(folder.ID))
                documents.Items.Add(new ListViewItem(doc.FileName) { Tag = doc.ID });
        }
    }

    /// <summary>Asks the user for one line of text.</summary>
    public class InputForm : Form
    {
        private readonly TextBox input = new TextBox { Location = new Point(12, 40), Width = 360 };

        public InputForm(string title, string description)
        {
            Text = title;
            ClientSize = new Size(384, 110);
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(216, 76) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(297, 76) };
            Controls.AddRange(new Control[] { new Label { Text = description, Location = new Point(12, 12), AutoSize = true }, input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The text is returned whatever the result, so callers must check for OK before using it.
        /// </summary>
        public DialogResult ShowDialog(out string value)
        {
            DialogResult result = ShowDialog();
            value = input.Text;
            return result;
        }
    }

    /// <summary>Shows the add-in's name and version.</summary>
    public class LDAboutBox : Form
    {
        public LDAboutBox()
        {
            // The name and version shown come from the assembly that contains this form.
            System.Reflection.AssemblyName name = typeof(LDAboutBox).Assembly.GetName();
            Text = "About";
            ClientSize = new Size(300, 80);
            Controls.Add(new Label { Text = name.Name + " " + name.Version, Location = new Point(12, 12), AutoSize = true });
        }
    }
}
