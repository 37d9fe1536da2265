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

[TestFixture, Apartment(ApartmentState.STA)]
public class AddinTests
{
    static readonly string Data = Path.Combine(Path.GetTempPath(), "belle-server-" + Guid.NewGuid().ToString("N"));
    const string Key = "test-key";
    static AddinModule module;
    static Outlook.Application app;

    [OneTimeSetUp]
    public void Start()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Data, "config"));
        new Thread(() => Server.Main(new[] { "8391", Key, Data, DocumentLogic.OfficeClientFeature })) { IsBackground = true }.Start();
        Thread.Sleep(500);
        OutlookConfigXML config = OutlookConfigXML.Instance;
        config.Uri = "http://127.0.0.1:8391/";
        config.ApiKey = Key;
        config.FolderID = 5;
        app = new Outlook.Application();
        app.Explorers.Add(app.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox), 0);
        module = new AddinModule();
        module.Connect(app);
    }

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
        int next = 0;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
            if (form != null && next < answers.Length) answers[next++](form);
        };
        timer.Start();
        module.GetContainer().Components.OfType<ADXControl>().First(c => c.Caption == caption && c.Clickable).PerformClick();
        timer.Stop();
        Assert.AreEqual(answers.Length, next, "dialogs answered");
    }

    static void Ok(Form form) { form.DialogResult = DialogResult.OK; }

    static string[] Stored(string pattern)
    {
        return Directory.GetFiles(Path.Combine(Data, "docs"), pattern, SearchOption.AllDirectories);
    }

    [Test]
    public void SaveEmailsFilesTheSelectedMailWithItsMetadata()
    {
        Outlook.Explorer explorer = app.ActiveExplorer();
        explorer.Selection.Clear();
        explorer.Selection.Add(Mail("Quarterly report"));
        Click("Save e-mail(s)", Ok, Ok);
        string msg = Stored("Quarterly report.msg").Single();
        string meta = File.ReadAllText(Path.Combine(Path.GetDirectoryName(msg), "document.xml"));
        StringAssert.Contains("<folderId>5</folderId>", meta);
        StringAssert.Contains("ann@example.org", meta);
        StringAssert.Contains("Subject: Quarterly report", File.ReadAllText(msg, System.Text.Encoding.Unicode));
    }

    [Test]
    public void SaveAttachmentsFilesEachAttachment()
    {
        Outlook.Explorer explorer = app.ActiveExplorer();
        explorer.Selection.Clear();
        explorer.Selection.Add(Mail("With files", "offer.txt"));
        Click("Import attachment(s)", Ok, Ok);
        Assert.AreEqual("content of offer.txt", File.ReadAllText(Stored("offer.txt").Single()));
    }

    [Test]
    public void WrongApiKeyIsRefused()
    {
        Assert.IsTrue(new DocumentLogic(new LDAccount("http://127.0.0.1:8391/", Key, "en")).testConnection());
        Assert.Throws<System.Web.Services.Protocols.SoapException>(() => new DocumentLogic(new LDAccount("http://127.0.0.1:8391/", "wrong", "en")).testConnection());
    }
}
