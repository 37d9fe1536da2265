/*
 * Shows messages and two counts, which the caller sets in the public fields before showing; they
 * are read only once, in OnLoad, so later changes don't appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BelleLia.form {
    /// <summary>
    /// Shows what the watched folder has imported.
    /// </summary>
    public class ActivityLogForm : Form {
        private ListBox listBoxMessages = new ListBox { Dock = DockStyle.Fill };
        private Label labelCounts = new Label { Dock = DockStyle.Bottom, Height = 24 };

        public List<string> Messages;
        public int CountImported;
        public int CountProcessed;

        public ActivityLogForm() {
            Text = "Activity Log";
            ClientSize = new Size(480, 320);
            Controls.Add(listBoxMessages);
            Controls.Add(labelCounts);
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // A null Messages list leaves the list box empty; the counts are shown regardless.
            if (Messages != null)
                listBoxMessages.Items.AddRange(Messages.ToArray());
            labelCounts.Text = string.Format("Imported: {0}   Processed: {1}", CountImported, CountProcessed);
        }
    }
}
