/*
 * Shows attachment names as ticked, renamable list items and returns the ticked ones, each paired
 * with the name it should be saved under. The caller fills the list with addItemsToSelection
 * before showing the dialog and reads getSelectedAttachments after it closes. Each item keeps its
 * original name in Tag, while the user's in-place edit changes only its Text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace BelleLia {
    /// <summary>
    /// Lists a mail's attachments, all ticked; the user unticks the ones not to save and may rename the others.
    /// </summary>
    public class AttachmentSelectorForm : Form {
        /// <summary>
        /// LabelEdit lets the user rename an item in place, which changes only Text; Tag keeps the
        /// original name as the lookup key.
        /// </summary>
        private ListView listViewAttachments = new ListView { Dock = DockStyle.Fill, View = View.List, CheckBoxes = true, LabelEdit = true };

        public AttachmentSelectorForm() {
            ResourceManager resources = new ResourceManager(typeof(BelleLia.Resources.OutlookStrings));
            Text = resources.GetString("attachments");
            ClientSize = new Size(400, 300);
            StartPosition = FormStartPosition.CenterParent;
            Panel panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Button ok = new Button { Text = resources.GetString("accept"), DialogResult = DialogResult.OK, Location = new Point(232, 8) };
            Button cancel = new Button { Text = resources.GetString("cancel"), DialogResult = DialogResult.Cancel, Location = new Point(313, 8) };
            panel.Controls.AddRange(new Control[] { ok, cancel });
            // The Fill list is added before the bottom panel, so the panel takes its strip first
            // and the list fills what remains.
            Controls.Add(listViewAttachments);
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void addItemsToSelection(List<string> names) {
            // Every name starts ticked, so the user unticks the attachments they don't want.
            foreach (string name in names)
                listViewAttachments.Items.Add(new ListViewItem(name) { Tag = name, Checked = true });
        }

        /// <summary>The ticked attachments: original name to the name to save under.</summary>
        public Dictionary<string, string> getSelectedAttachments() {
            Dictionary<string, string> selected = new Dictionary<string, string>();
            // Keys are original names set through the indexer, so two items with the same original
            // name give one entry and the last ticked one wins; for example, two "a.pdf" items
            // renamed "x" and "y" give {"a.pdf": "y"}.
            foreach (ListViewItem item in listViewAttachments.CheckedItems)
                selected[(string)item.Tag] = item.Text;
            // The dictionary is empty when nothing is ticked.
            return selected;
        }
    }
}
