/*
 * Runs end-to-end tests of the Outlook add-in against a local server. The server runs on a
 * background thread, and the add-in's singleton configuration points at it. Most tests click an
 * add-in control and answer the dialogs it opens through a timer that polls for modal forms. They
 * then check the files and metadata the server wrote under the temporary data directory. The
 * module, the Outlook application and OutlookConfigXML.Instance are shared by every test. Tests
 * that change a configuration flag or the key put it back in a finally block. Start must run
 * before any helper is used.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using BelleLia;
using BelleLia.config;
using LDOfficeCore.bean;
using LDOfficeCore.logic;
using NUnit.Framework;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>
/// The Windows Forms dialogs and the Forms timer used by Answering need a single-threaded
/// apartment, so the fixture asks NUnit for one.
/// </summary>
[TestFixture, Apartment(ApartmentState.STA)]
public class AddinTests
{
    /// <summary>
    /// A fresh GUID in "N" form makes a new data root for each run. The server stores documents
    /// under its docs subfolder, and Mail writes attachment source files directly into it.
    /// </summary>
    static readonly string Data = Path.Combine(Path.GetTempPath(), "belle-server-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The same key goes to the server and into the configuration, and the Settings test finds the
    /// key box by this text.
    /// </summary>
    const string Key = "test-key";
    static AddinModule module;
    static Outlook.Application app;

    [OneTimeSetUp]
    public void Start()
    {
        // XDG_CONFIG_HOME is pointed into the data directory before OutlookConfigXML.Instance is
        // first touched, so code that reads this variable looks there.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Data, "config"));
        // The server takes the port, the key, the data root and the feature flag. The thread is a
        // background thread, so it does not keep the test process alive, and a fixed 500 ms wait
        // comes before the first request.
        new Thread(() => Server.Main(new[] { "8391", Key, Data, DocumentLogic.OfficeClientFeature })) { IsBackground = true }.Start();
        Thread.Sleep(500);
        OutlookConfigXML config = OutlookConfigXML.Instance;
        config.Uri = "http://127.0.0.1:8391/";
        config.ApiKey = Key;
        // Folder 5 is the default target, which the first test checks in the stored metadata.
        config.FolderID = 5;
        app = new Outlook.Application();
        // Select works through ActiveExplorer, which needs this explorer on the inbox.
        app.Explorers.Add(app.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox), 0);
        module = new AddinModule();
        module.Connect(app);
    }

    /// <summary>
    /// Builds a sent mail from Ann to bob. Each attachment is first written to the data root with
    /// the text "content of " plus its name, so tests can compare downloaded contents with that
    /// string.
    /// </summary>
    static Outlook.MailItem Mail(string subject, params string[] attachments)
    {
        Outlook.MailItem mail = new Outlook.MailItem(app) { Subject = subject, SenderName = "Ann", SenderEmailAddress = "ann@example.org", Body = "Hello", Sent = true, SentOn = DateTime.Now };
        mail.Recipients.Add("bob@example.org");
        foreach (string name in attachments)
        {
            string file = Path.Combine(Data, name);
            File.WriteAllText(file, "content of " + name);
            mail.Attachments.Add(file, 1, 1, name);
        }
        return mail;
    }

    /// <summary>Clicks the add-in control with this caption while the given actions answer the dialogs it opens, in order.</summary>
    static void Click(string caption, params Action<Form>[] answers)
    {
        // Several components can share a caption, so only the first clickable one with an exact
        // caption match is pressed.
        Answering(() => module.GetContainer().Components.OfType<ADXControl>().First(c => c.Caption == caption && c.Clickable).PerformClick(), answers);
    }

    /// <summary>
    /// While action runs, the timer keeps ticking inside any modal loop it opens. Each 200 ms tick
    /// answers at most one dialog, the last visible modal form. For example, with two answers
    /// exactly two dialogs must appear. A third dialog is closed and counted, and a missing dialog
    /// leaves next short, so either case fails the final assertion.
    /// </summary>
    static void Answering(Action action, params Action<Form>[] answers)
    {
        int next = 0;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
            if (form != null && next < answers.Length) answers[next++](form);
            else if (form != null) { next++; form.Close(); } // an unexpected dialog fails the test instead of waiting
        };
        timer.Start();
        action();
        timer.Stop();
        Assert.AreEqual(answers.Length, next, "dialogs answered");
    }

    /// <summary>
    /// Setting DialogResult on a modal form ends its ShowDialog with OK.
    /// </summary>
    static void Ok(Form form) { form.DialogResult = DialogResult.OK; }

    /// <summary>Presses the button after the answer returns, so a dialog it opens is answered next.</summary>
    static void Press(Form form, string text) { form.BeginInvoke((Action)(() => Find<Button>(form, text).PerformClick())); }

    /// <summary>
    /// Searches depth-first, children before later siblings, and returns the first control of type
    /// T whose Text matches, or any text when text is null. It returns null if nothing matches.
    /// </summary>
    static T Find<T>(Control parent, string text = null) where T : Control
    {
        foreach (Control child in parent.Controls)
        {
            if (child is T && (text == null || child.Text == text)) return (T)child;
            T found = Find<T>(child, text);
            if (found != null) return found;
        }
        return null;
    }

    static Outlook.Inspector Open(Outlook.MailItem mail)
    {
        // Removing every other inspector leaves the new mail as the only open one. The Inspectors
        // collection is 1-based, and ToList copies it before any removal.
        Outlook.Inspector inspector = app.Inspectors.Add(mail);
        foreach (Outlook.Inspector other in Enumerable.Range(1, app.Inspectors.Count).Select(i => app.Inspectors[i]).Where(i => i != inspector).ToList())
            app.Inspectors.Remove(other);
        return inspector;
    }

    static void Select(params object[] mails)
    {
        app.ActiveExplorer().Selection.Clear();
        app.ActiveExplorer().Selection.AddRange(mails);
    }

    /// <summary>
    /// Each stored file sits in its own directory next to a document.xml holding its metadata.
    /// </summary>
    static string Meta(string file) { return File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "document.xml")); }

    static string[] Stored(string pattern)
    {
        // Searches the whole docs tree, so patterns may use wildcards such as "Ann *From
        // Exchange*.msg".
        return Directory.GetFiles(Path.Combine(Data, "docs"), pattern, SearchOption.AllDirectories);
    }

    [Test]
    public void SaveEmailsFilesTheSelectedMailWithItsMetadata()
    {
        Select(Mail("Quarterly report"));
        // Saving a selected mail opens two dialogs, and both are confirmed.
        Click("Save e-mail(s)", Ok, Ok);
        string msg = Stored("Quarterly report.msg").Single();
        StringAssert.Contains("<folderId>5</folderId>", Meta(msg));
        StringAssert.Contains("ann@example.org", Meta(msg));
        // The stored .msg is read as UTF-16 to find the subject header.
        StringAssert.Contains("Subject: Quarterly report", File.ReadAllText(msg, System.Text.Encoding.Unicode));

        // An Exchange sender that resolves to no address, with title composition on
        Outlook.MailItem exchange = Mail("From Exchange");
        // An "EX" sender type with an X.500-style address and title composition on must still give
        // a file named after Ann and the subject.
        exchange.SenderEmailType = "EX";
        exchange.SenderEmailAddress = "/o=ExchangeLabs/cn=ann";
        OutlookConfigXML.Instance.TitleCompEnabled = true;
        try { Select(exchange); Click("Save e-mail(s)", Ok, Ok); }
        finally { OutlookConfigXML.Instance.TitleCompEnabled = false; }
        StringAssert.Contains("<name>sendername</name><stringValue>Ann</stringValue>", Meta(Stored("Ann *From Exchange*.msg").Single()));
    }

    [Test]
    public void SaveAttachmentsFilesEachAttachmentInTheBrowsedFolder()
    {
        Select(Mail("With files", "offer.txt"));
        // Browse opens a second dialog with the folder tree, where the Archive child of the first
        // root node is picked. Two more confirmations follow.
        Click("Import attachment(s)", f => Press(f, "Browse..."), f =>
        {
            TreeView tree = Find<TreeView>(f);
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Archive");
            Ok(f);
        }, Ok, Ok);
        string file = Stored("offer.txt").Single();
        Assert.AreEqual("content of offer.txt", File.ReadAllText(file));
        // The Archive node corresponds to server folder 6.
        StringAssert.Contains("<folderId>6</folderId>", Meta(file));
    }

    [Test]
    public void SaveToServerInBothModesLinksTheAttachmentToItsMail()
    {
        Select(Mail("Both parts", "both.txt"));
        Click("Save to the server", f => { Find<RadioButton>(f, "Both").Checked = true; Ok(f); }, Ok);
        // The name of the directory holding a stored file serves as its document ID.
        string mailId = Path.GetFileName(Path.GetDirectoryName(Stored("Both parts.msg").Single()));
        string attachmentId = Path.GetFileName(Path.GetDirectoryName(Stored("both.txt").Single()));
        // links.txt is tab-separated. Its first two columns, joined by a space, must hold the mail
        // ID followed by the attachment ID.
        CollectionAssert.Contains(File.ReadAllLines(Path.Combine(Data, "links.txt")).Select(l => string.Join(" ", l.Split('\t').Take(2))), mailId + " " + attachmentId);

        // With attachment selection on, the attachments are chosen in a dialog
        OutlookConfigXML.Instance.AttachmentSelectionEnabled = true;
        Select(Mail("Both chosen", "chosen.txt"));
        // Attachment selection adds one dialog, so three answers are needed here instead of two.
        try { Click("Save to the server", f => { Find<RadioButton>(f, "Both").Checked = true; Ok(f); }, Ok, Ok); }
        finally { OutlookConfigXML.Instance.AttachmentSelectionEnabled = false; }
        Assert.AreEqual(1, Stored("chosen.txt").Length);
    }

    [Test]
    public void SaveToServerWithAttachmentsOnlyFilesNoMail()
    {
        Select(Mail("Only attachments", "only.txt"));
        Click("Save to the server", f => { Find<RadioButton>(f, "Attachments").Checked = true; Ok(f); }, Ok);
        Assert.AreEqual(1, Stored("only.txt").Length);
        // In attachments-only mode the attachment is stored but no .msg is.
        Assert.IsEmpty(Stored("Only attachments.msg"));
    }

    [Test]
    public void UploadMessageFilesTheOpenMail()
    {
        Open(Mail("Opened mail"));
        // The inspector controls act on the mail opened by Open, not on the explorer selection.
        Click("Upload Message", Ok, Ok);
        Assert.AreEqual(1, Stored("Opened mail.msg").Length);
    }

    [Test]
    public void UploadAttachmentsFilesTheOpenMailsAttachments()
    {
        Open(Mail("Opened with file", "opened.txt"));
        Click("Upload Attachments", Ok, Ok);
        Assert.AreEqual("content of opened.txt", File.ReadAllText(Stored("opened.txt").Single()));
    }

    /// <summary>Files an attachment into the Archive folder (6) and opens a new mail to attach it to.</summary>
    static Outlook.MailItem ComposeWithServerFile(string name, Action<Form> choose, params Action<Form>[] after)
    {
        Select(Mail("Filed " + name, name));
        // Instead of browsing, the first dialog gets target folder 6 set directly on its form.
        Click("Import attachment(s)", f => { ((BelleLia.form.SaveInForm)f).targetFolderID = 6; Ok(f); }, Ok);
        Outlook.MailItem mail = new Outlook.MailItem(app);
        Open(mail);
        // The Attach files dialog is answered first, and the answers in after handle any dialogs
        // that follow. choose runs just before OK, so it can set an option or change the server's
        // files.
        Click("Attach files", new Action<Form>[] { f =>
        {
            TreeView tree = Find<TreeView>(f);
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Archive");
            Find<ListView>(f).Items.Cast<ListViewItem>().First(i => i.Text == name).Checked = true;
            choose(f);
            Ok(f);
        } }.Concat(after).ToArray());
        return mail;
    }

    [Test]
    public void AttachFromServerAddsThePdfConversion()
    {
        Outlook.MailItem mail = ComposeWithServerFile("contract.txt", f => Find<CheckBox>(f, "PDF").Checked = true);
        Outlook.Attachment pdf = mail.Attachments.Single();
        Assert.AreEqual("contract.pdf", pdf.FileName);
        // The PDF is decoded as ASCII only to check its "%PDF" header and the embedded text.
        string text = System.Text.Encoding.ASCII.GetString(pdf.Data);
        StringAssert.StartsWith("%PDF", text);
        StringAssert.Contains("content of contract.txt", text);

        // A file the server cannot hand out is not attached, and the user is told
        string caption = null;
        // Deleting the stored copy just before OK leaves the server unable to serve it, and the
        // dialog that follows records its caption.
        Outlook.MailItem lost = ComposeWithServerFile("lost.txt", f => File.Delete(Stored("lost.txt").Single()), f => { caption = f.Text; Ok(f); });
        Assert.IsEmpty(lost.Attachments);
        Assert.AreEqual("Error", caption);
    }

    [Test]
    public void AttachFromServerAsDownloadLinkServesTheFile()
    {
        Outlook.MailItem mail = ComposeWithServerFile("linked.txt", f => Find<CheckBox>(f, "Download link").Checked = true);
        Assert.IsEmpty(mail.Attachments);
        // The link is taken from the first angle-bracketed text in the body that starts with http.
        string url = System.Text.RegularExpressions.Regex.Match(mail.Body, "<(http[^>]+)>").Groups[1].Value;
        Assert.AreEqual("content of linked.txt", new System.Net.WebClient().DownloadString(url));
    }

    [Test]
    public void SentMailIsFiledInThePanesFolderAndRemembered()
    {
        Outlook.MailItem mail = new Outlook.MailItem(app) { Subject = "Outgoing" };
        mail.Recipients.Add("dan@example.org");
        // Opening the inspector in compose mode through the forms manager gives the pane that the
        // send handler consults.
        ADXOlForm2 pane = (ADXOlForm2)module.GetContainer().Components.OfType<AddinExpress.OL.ADXOlFormsManager>().Single()
            .InspectorOpened(Open(mail), AddinExpress.OL.ADXOlInspectorMode.Compose).Single();
        pane.checkBoxSaveMailItemFolder.Checked = true;
        // targetFolder is static, so it stays set for the refused mail below and for any later
        // pane.
        ADXOlForm2.targetFolder = new LDFolder { ID = 6, Path = "/Default/Archive" };
        Answering(() => Assert.IsFalse(module.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single().RaiseItemSend(mail)), Ok);
        pane.Dispose();
        StringAssert.Contains("<folderId>6</folderId>", Meta(Stored("Outgoing.msg").Single()));
        // A folder used for a send is remembered at the front of the recent-folder cache.
        Assert.AreEqual(6, FolderCache.GetInstance(10).GetItems().First().ID);

        // A mail the server refuses is reported once, and not as filed
        Outlook.MailItem refused = new Outlook.MailItem(app) { Subject = "Refused" };
        pane = (ADXOlForm2)module.GetContainer().Components.OfType<AddinExpress.OL.ADXOlFormsManager>().Single()
            .InspectorOpened(Open(refused), AddinExpress.OL.ADXOlInspectorMode.Compose).Single();
        pane.checkBoxSaveMailItemFolder.Checked = true;
        OutlookConfigXML.Instance.ApiKey = "wrong";
        // Answering expects exactly one dialog, so a second error report would fail here. The key
        // and the pane are restored even if the send throws.
        try { Answering(() => module.GetContainer().Components.OfType<ADXOutlookAppEvents>().Single().RaiseItemSend(refused), Ok); }
        finally { OutlookConfigXML.Instance.ApiKey = Key; pane.Dispose(); }
        Assert.IsEmpty(Stored("Refused.msg"));
    }

    [Test]
    public void MailMovedIntoTheWatchedFolderIsFiledAndLogged()
    {
        Outlook.MAPIFolder root = (Outlook.MAPIFolder)app.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Parent;
        // The inbox's parent must hold exactly one subfolder with this name, or Single throws.
        Outlook.MAPIFolder watched = Enumerable.Range(1, root.Folders.Count).Select(i => root.Folders[i]).Single(f => f.Name == "SolviVo watched folder");
        Mail("Watched mail").Move(watched);
        // The check right after Move expects the mail to be filed by the time Move returns.
        Assert.AreEqual(1, Stored("Watched mail.msg").Length);
        // With no answers, any modal dialog would be closed and fail the test, so the activity log
        // must open as a non-modal form.
        Click("Activity Log");
        Form log = Application.OpenForms.OfType<BelleLia.form.ActivityLogForm>().Last();
        CollectionAssert.Contains(Find<ListBox>(log).Items, "Importing msg: Watched mail");
        log.Close();
    }

    [Test]
    public void AboutShowsTheAddinsVersion()
    {
        Click("About");
        Form about = Application.OpenForms.OfType<LDOfficeCore.form.LDAboutBox>().Last();
        // The first Label in the box must read "BelleLia " followed by the add-in assembly
        // version.
        Assert.AreEqual("BelleLia " + typeof(AddinModule).Assembly.GetName().Version, Find<Label>(about).Text);
        about.Close();
    }

    [Test]
    public void SettingsTestRefusesAWrongKeyAndOkSavesTheKeyEncrypted()
    {
        // The config file is deleted first, so the file read afterwards is the one written when OK
        // is pressed.
        File.Delete(OutlookConfigXML.Instance.configFilename);
        // Three dialogs follow in turn: the settings form with the key replaced and Test pressed,
        // the "Connection failed" message, and the settings form again with the key restored and
        // OK pressed.
        Click("Settings",
            f => { Find<TextBox>(f, Key).Text = "wrong"; Press(f, "Test"); },
            f => { Assert.AreEqual("Connection failed", f.Text); Ok(f); },
            f => { Find<TextBox>(f, "wrong").Text = Key; Press(f, "OK"); });
        string config = File.ReadAllText(OutlookConfigXML.Instance.configFilename);
        string stored = System.Text.RegularExpressions.Regex.Match(config, "<apiKey>(.*)</apiKey>").Groups[1].Value;
        Assert.AreNotEqual(Key, stored);
        // The private static password is read by reflection to check that the stored value
        // decrypts back to the key.
        string password = (string)typeof(OutlookConfigXML).GetField("SOLVIVO_ENCRYPT_PASSWORD", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.AreEqual(Key, LDOfficeCore.util.Crypt.DecryptString(stored, password));
    }

    [Test]
    public void FolderCacheKeepsTheLastDistinctFoldersNewestFirst()
    {
        IFolderCache cache = FolderCache.GetInstance(10);
        // Eleven distinct folders fill a cache of ten. Folder 100, the oldest, drops out, leaving
        // 110 down to 101. Re-adding 105 moves it to the front rather than adding a duplicate,
        // giving the order below.
        for (int id = 100; id <= 110; id++) cache.Add(new LDFolder { ID = id, Path = "/f" + id });
        cache.Add(new LDFolder { ID = 105, Path = "/f105" });
        CollectionAssert.AreEqual(new long[] { 105, 110, 109, 108, 107, 106, 104, 103, 102, 101 }, cache.GetItems().Select(f => f.ID));
    }

    [Test]
    public void ServerRefusesAWrongKeyAndAClientWithoutTheFeature()
    {
        Assert.IsTrue(new DocumentLogic(new LDAccount("http://127.0.0.1:8391/", Key, "en")).testConnection());
        // A wrong key surfaces as a SoapException rather than a false result.
        Assert.Throws<System.Web.Services.Protocols.SoapException>(() => new DocumentLogic(new LDAccount("http://127.0.0.1:8391/", "wrong", "en")).testConnection());
        Assert.IsTrue(new DocumentLogic(new LDAccount("http://127.0.0.1:8391/", Key, "en")).CheckFeatureEnabled());
        // A second server on port 8392, started without the feature argument and with its own data
        // directory, must report the feature as disabled.
        new Thread(() => Server.Main(new[] { "8392", Key, Path.Combine(Data, "plain") })) { IsBackground = true }.Start();
        Thread.Sleep(500);
        Assert.IsFalse(new DocumentLogic(new LDAccount("http://127.0.0.1:8392/", Key, "en")).CheckFeatureEnabled());
    }
}
