// Host example: stands in for Outlook loading the add-in (Outlook can't run here). It does the host's part only:
// hands the add-in the Outlook stand-in, shows the add-in's controls as buttons that raise their clicks,
// opens mails, composes and sends them (ItemSend, with the add-in's side pane) and moves mails into the
// watched folder (ItemAdd). Closing the inbox raises Quit.
// Usage: Host.exe <folder of *.mail files>
// A mail file is text: header lines "From: Name <address>", "To: a; b", "Cc: c", "Subject: s", "Date: d"
// and "Attachment: file" (a file beside the mail file), a blank line, then the body.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

public static class Host
{
    static readonly Outlook.Application app = new Outlook.Application();
    static readonly BelleLia.AddinModule module = new BelleLia.AddinModule();

    [STAThread]
    public static void Main(string[] args)
    {
        Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        Outlook.MAPIFolder inbox = app.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox);
        foreach (string file in Directory.GetFiles(args[0], "*.mail").OrderBy(f => f))
        {
            Outlook.MailItem mail = new Outlook.MailItem(app) { Sent = true };
            Parse(mail, File.ReadAllText(file), args[0]);
            mail.Move(inbox);
        }
        Outlook.Explorer explorer = app.Explorers.Add(inbox, 0);
        module.Connect(app);

        ListView list = new ListView { View = View.Details, FullRowSelect = true };
        list.Columns.Add("Subject", 300); list.Columns.Add("From", 200); list.Columns.Add("Date", 200);
        Action fill = () =>
        {
            list.Items.Clear();
            for (int i = 1; i <= inbox.Items.Count; i++)
            {
                Outlook.MailItem mail = (Outlook.MailItem)inbox.Items[i];
                list.Items.Add(new ListViewItem(new[] { mail.Subject, mail.SenderName, mail.SentOn.ToString() }) { Tag = mail });
            }
        };
        fill();
        list.SelectedIndexChanged += (s, e) =>
        {
            explorer.Selection.Clear();
            explorer.Selection.AddRange(list.SelectedItems.Cast<ListViewItem>().Select(item => item.Tag));
        };
        Outlook.MAPIFolder root = (Outlook.MAPIFolder)inbox.Parent;
        Form main = Window("Inbox", ADXRibbons.msrOutlookExplorer, list, null, null,
            Button("Open", () => { foreach (Outlook.MailItem mail in explorer.Selection) Open(mail); }),
            Button("New mail", Compose),
            Button("Move to watched folder", () =>
            {
                Outlook.MAPIFolder watched = Enumerable.Range(1, root.Folders.Count).Select(i => root.Folders[i]).First(f => f.Name == "SolviVo watched folder");
                foreach (Outlook.MailItem mail in explorer.Selection.ToList()) mail.Move(watched);
                fill();
            }));
        main.FormClosed += (s, e) => Events().RaiseQuit();
        Application.Run(main);
    }

    static ADXOutlookAppEvents Events() => module.GetContainer().Components.OfType<ADXOutlookAppEvents>().First();

    static Button Button(string caption, Action click)
    {
        Button button = new Button { Text = caption, AutoSize = true };
        button.Click += (s, e) => click();
        return button;
    }

    /// <summary>A window with the add-in's controls for this ribbon (command bars belong to the explorer) above its content.</summary>
    static Form Window(string title, ADXRibbons ribbon, Control content, Action before, Action after, params Button[] extra)
    {
        Form form = new Form { Text = title, Width = 900, Height = 600 };
        FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        foreach (ADXControl control in module.GetContainer().Components.OfType<ADXControl>()
            .Where(c => c.Clickable && ((c.Ribbons & ribbon) != 0 || c.Ribbons == 0 && ribbon == ADXRibbons.msrOutlookExplorer)))
            bar.Controls.Add(Button(control.Caption, () => { before?.Invoke(); control.PerformClick(); after?.Invoke(); }));
        bar.Controls.AddRange(extra);
        content.Dock = DockStyle.Fill;
        form.Controls.Add(content);
        form.Controls.Add(bar);
        return form;
    }

    static TextBox Editor(string text, bool readOnly) =>
        new TextBox { Multiline = true, AcceptsReturn = true, ReadOnly = readOnly, ScrollBars = ScrollBars.Both, Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n") };

    static void Open(Outlook.MailItem mail)
    {
        Outlook.Inspector inspector = app.Inspectors.Add(mail);
        Form form = Window(mail.Subject, ADXRibbons.msrOutlookMailRead, Editor(Text(mail), true), null, null);
        form.FormClosed += (s, e) => app.Inspectors.Remove(inspector);
        form.Show();
    }

    /// <summary>A new mail edited as text in the mail file format; the add-in's side pane sits below it.</summary>
    static void Compose()
    {
        Outlook.MailItem mail = new Outlook.MailItem(app);
        Outlook.Inspector inspector = app.Inspectors.Add(mail);
        TextBox text = Editor(Text(mail), false);
        Form form = null;
        form = Window("New mail", ADXRibbons.msrOutlookMailCompose, text,
            () => Parse(mail, text.Text, "."), () => text.Text = Editor(Text(mail), false).Text,
            Button("Send", () =>
            {
                Parse(mail, text.Text, ".");
                if (Events().RaiseItemSend(mail)) return;
                mail.Sent = true;
                mail.SentOn = DateTime.Now;
                form.Close();
            }));
        foreach (ADXOlForm pane in module.GetContainer().Components.OfType<ADXOlFormsManager>().First().InspectorOpened(inspector, ADXOlInspectorMode.Compose))
        {
            pane.Dock = DockStyle.Bottom;
            form.Controls.Add(pane);
        }
        form.FormClosed += (s, e) => app.Inspectors.Remove(inspector);
        form.Show();
    }

    /// <summary>The mail in the mail file format, as the stand-in's SaveAs writes it.</summary>
    static string Text(Outlook.MailItem mail)
    {
        string file = Path.GetTempFileName();
        mail.SaveAs(file, Outlook.OlSaveAsType.olTXT);
        string text = File.ReadAllText(file, Encoding.Unicode);
        File.Delete(file);
        return text;
    }

    static void Parse(Outlook.MailItem mail, string text, string dir)
    {
        string[] parts = text.Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
        mail.Recipients.Clear();
        foreach (string line in parts[0].Split('\n').Where(l => l.Contains(':')))
        {
            string name = line.Substring(0, line.IndexOf(':')), value = line.Substring(name.Length + 1).Trim();
            int lt = value.IndexOf('<');
            DateTime date;
            if (name == "From")
            {
                mail.SenderName = lt < 0 ? value : value.Substring(0, lt).Trim();
                mail.SenderEmailAddress = lt < 0 ? value : value.Substring(lt + 1).TrimEnd('>');
            }
            else if (name == "To" || name == "Cc")
                foreach (string recipient in value.Split(';').Select(r => r.Trim()).Where(r => r != ""))
                    mail.Recipients.Add(recipient).Type = (int)(name == "To" ? Outlook.OlMailRecipientType.olTo : Outlook.OlMailRecipientType.olCC);
            else if (name == "Subject") mail.Subject = value;
            else if (name == "Date" && DateTime.TryParse(value, out date)) mail.SentOn = date;
            else if (name == "Attachment" && !mail.Attachments.Any(a => a.FileName == Path.GetFileName(value)))
                mail.Attachments.Add(Path.Combine(dir, value), 1, 1, value);
        }
        mail.Body = parts.Length > 1 ? parts[1] : "";
    }
}
