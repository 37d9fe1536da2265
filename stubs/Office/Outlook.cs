// Stand-in for Microsoft.Office.Interop.Outlook, which is not served and needs Outlook itself.
// Only the members BelleLia calls; items hold real data in memory, SaveAs and SaveAsFile write real files,
// and moving a mail into a folder fires that folder's ItemAdd.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox = 6 }
    public enum OlItemType { olMailItem = 0 }
    public enum OlSaveAsType { olTXT = 0, olMSG = 3, olMSGUnicode = 9 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlEditorType { olEditorText = 1, olEditorHTML = 2, olEditorRTF = 3, olEditorWord = 4 }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeRemoteUserAddressEntry = 5, olSmtpAddressEntry = 30 }

    public interface _Application
    {
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        string Version { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        NameSpace GetNamespace(string type);
    }

    public class Application : _Application
    {
        private readonly NameSpace session;
        public Application()
        {
            Explorers = new Explorers();
            Inspectors = new Inspectors(this);
            session = new NameSpace(this);
        }
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }
        /// <summary>
        /// A fixed version string, unlike Outlook, which reports the version of the installed
        /// program.
        /// </summary>
        public string Version => "16.0.0.0";
        public Explorer ActiveExplorer() => Explorers.Count > 0 ? Explorers[1] : null;
        public Inspector ActiveInspector() => Inspectors.Count > 0 ? Inspectors[Inspectors.Count] : null;
        public NameSpace GetNamespace(string type) => session;
    }

    public class NameSpace
    {
        private readonly MAPIFolder inbox;
        public NameSpace(Application app)
        {
            MAPIFolder root = new MAPIFolder("Personal Folders", app, null);
            inbox = root.Folders.Add("Inbox", OlDefaultFolders.olFolderInbox);
        }
        /// <summary>
        /// The requested folder type is ignored and the inbox comes back every time, unlike
        /// Outlook, which returns the default folder of the kind asked for.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders type) => inbox;
    }

    public class MAPIFolder
    {
        public MAPIFolder(string name, Application app, object parent)
        {
            Name = name; Application = app; Parent = parent;
            Folders = new Folders(this); Items = new Items(this);
        }
        public string Name { get; }
        public object Parent { get; }
        public Application Application { get; }
        public Folders Folders { get; }
        public Items Items { get; }
    }

    public class Folders
    {
        private readonly MAPIFolder owner;
        private readonly List<MAPIFolder> list = new List<MAPIFolder>();
        public Folders(MAPIFolder owner) { this.owner = owner; }
        public int Count => list.Count;
        public MAPIFolder this[object index] => list[(int)index - 1];
        public MAPIFolder Add(string name, object type)
        {
            MAPIFolder folder = new MAPIFolder(name, owner.Application, owner);
            list.Add(folder);
            return folder;
        }
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public class Items
    {
        private readonly MAPIFolder folder;
        private readonly List<object> list = new List<object>();
        public Items(MAPIFolder folder) { this.folder = folder; }
        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public int Count => list.Count;
        public object this[object index] => list[(int)index - 1];
        /// <summary>Creates an item that belongs to the folder only once it is moved into it.</summary>
        public object Add(object type) => new MailItem(folder.Application) { Parent = folder };
        internal void Put(object item) { list.Add(item); ItemAdd?.Invoke(item); }
        internal void Take(object item) { list.Remove(item); }
    }

    public class Explorers
    {
        private readonly List<Explorer> list = new List<Explorer>();
        public int Count => list.Count;
        public Explorer this[object index] => list[(int)index - 1];
        public Explorer Add(object folder, object displayMode)
        {
            Explorer explorer = new Explorer { CurrentFolder = (MAPIFolder)folder };
            list.Add(explorer);
            return explorer;
        }
    }

    public class Explorer
    {
        public MAPIFolder CurrentFolder { get; set; }
        public Selection Selection { get; } = new Selection();
    }

    public class Selection : List<object>
    {
        public new object this[object index] => base[(int)index - 1];
    }

    public class Inspectors
    {
        private readonly List<Inspector> list = new List<Inspector>();
        public Inspectors(Application app) { Application = app; }
        public Application Application { get; }
        public int Count => list.Count;
        public Inspector this[object index] => list[(int)index - 1];
        public Inspector Add(object item)
        {
            Inspector inspector = new Inspector((MailItem)item);
            list.Add(inspector);
            return inspector;
        }
        public void Remove(Inspector inspector) { list.Remove(inspector); }
    }

    public class Inspector
    {
        public Inspector(MailItem item) { CurrentItem = item; }
        public MailItem CurrentItem { get; }
        public OlEditorType EditorType => OlEditorType.olEditorWord;
        public bool IsWordMail() => EditorType == OlEditorType.olEditorWord;
        /// <summary>The Word editor writes into the mail's body.</summary>
        public object WordEditor => new Word.Document(text => CurrentItem.Body += text);
    }

    public class PropertyAccessor
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!Values.TryGetValue(SchemaName, out value))
                throw new System.Runtime.InteropServices.COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }
        public void SetProperty(string SchemaName, object Value) { Values[SchemaName] = Value; }
    }

    public class ExchangeUser { public string PrimarySmtpAddress { get; set; } }

    public class AddressEntry
    {
        public OlAddressEntryUserType AddressEntryUserType { get; set; } = OlAddressEntryUserType.olSmtpAddressEntry;
        public ExchangeUser ExchangeUser { get; set; }
        public ExchangeUser GetExchangeUser() => ExchangeUser;
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    public class Account { public string DisplayName { get; set; } }

    public class Recipient
    {
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public string Name { get; set; }
        public string Address { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    public class Recipients : List<Recipient>
    {
        public new Recipient this[object index] => base[(int)index - 1];
        public Recipient Add(string Name)
        {
            Recipient recipient = new Recipient { Name = Name, Address = Name };
            base.Add(recipient);
            return recipient;
        }
    }

    public class Attachment
    {
        public Attachment(string fileName, byte[] data) { FileName = fileName; Data = data; }
        public string FileName { get; }
        public byte[] Data { get; }
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, Data); }
    }

    public class Attachments : List<Attachment>
    {
        public new Attachment this[object index] => base[(int)index - 1];
        /// <summary>Attaches a copy of the file at Source.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            string path = (string)Source;
            Attachment attachment = new Attachment(System.IO.Path.GetFileName(path), File.ReadAllBytes(path));
            base.Add(attachment);
            return attachment;
        }
    }

    public interface _MailItem
    {
        Application Application { get; }
        string Subject { get; set; }
        string Body { get; set; }
        bool Sent { get; }
        DateTime SentOn { get; }
        DateTime CreationTime { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        AddressEntry Sender { get; }
        Account SendUsingAccount { get; }
        Recipients Recipients { get; }
        string To { get; }
        string CC { get; }
        Attachments Attachments { get; }
        string FlagRequest { get; set; }
        void Save();
        void SaveAs(string Path, object Type);
        void Display(object Modal);
        object Move(MAPIFolder DestFldr);
    }

    public class MailItem : _MailItem
    {
        public MailItem(Application app) { Application = app; CreationTime = DateTime.Now; }
        public Application Application { get; }
        public MAPIFolder Parent { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; } = "";
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime CreationTime { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; } = "SMTP";
        public AddressEntry Sender { get; set; }
        public Account SendUsingAccount { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public string To => Line(OlMailRecipientType.olTo);
        public string CC => Line(OlMailRecipientType.olCC);
        public Attachments Attachments { get; } = new Attachments();
        public string FlagRequest { get; set; }
        public bool Saved { get; private set; }
        public bool Displayed { get; private set; }

        private string Line(OlMailRecipientType type) =>
            string.Join("; ", Recipients.Where(r => r.Type == (int)type).Select(r => r.Name));

        public void Save() { Saved = true; }
        public void Display(object Modal) { Displayed = true; }

        /// <summary>Writes the mail as text: headers, body and the attachments' names.</summary>
        public void SaveAs(string Path, object Type)
        {
            // The Type argument is ignored and the file is always UTF-16 text, even for olMSG and
            // olMSGUnicode, unlike Outlook, which writes a message file for the MSG types.
            StringBuilder text = new StringBuilder();
            text.AppendLine("From: " + SenderName + " <" + SenderEmailAddress + ">");
            text.AppendLine("To: " + To);
            text.AppendLine("Cc: " + CC);
            text.AppendLine("Subject: " + Subject);
            text.AppendLine("Date: " + (Sent ? SentOn : CreationTime).ToString("R"));
            if (!string.IsNullOrEmpty(FlagRequest)) text.AppendLine("Flag: " + FlagRequest);
            foreach (Attachment attachment in Attachments) text.AppendLine("Attachment: " + attachment.FileName);
            text.AppendLine();
            text.Append(Body);
            File.WriteAllText(Path, text.ToString(), Encoding.Unicode);
        }

        public object Move(MAPIFolder DestFldr)
        {
            // The same object is returned, unlike Outlook, whose Move returns the moved item as a
            // new object.
            Parent?.Items.Take(this);
            Parent = DestFldr;
            DestFldr.Items.Put(this);
            return this;
        }
    }
}
