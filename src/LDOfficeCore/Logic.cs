/*
 * Connects to the document server. SessionManager keeps one session per address and API key for
 * the whole process; it logs in lazily on the first GetSID and logs every session out on ShutDown,
 * after which the next GetInstance starts afresh. DocumentLogic (folders and system) and LDProxy2
 * (documents) build SOAP clients from the account's address and fetch the session ID from
 * SessionManager on each call. FolderCache is a process-wide list of the folders used most
 * recently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LDOfficeCore.bean;
using LDOfficeCore.Document;
using LDOfficeCore.LDSystem;
using LDOfficeCore.util;

namespace LDOfficeCore.logic
{
    /// <summary>One server session per address and API key, opened on first use and kept until ShutDown.</summary>
    public class SessionManager
    {
        /// <summary>
        /// The dictionary is static and shared by all accounts; every access locks on it.
        /// </summary>
        private static readonly Dictionary<string, SessionManager> instances = new Dictionary<string, SessionManager>();
        private readonly LDAccount account;
        private string sid;

        private SessionManager(LDAccount account) { this.account = account; }

        public static SessionManager GetInstance(LDAccount account)
        {
            lock (instances)
            {
                // Language is not part of the key, so accounts that differ only in language share
                // the manager created for the first of them.
                string key = account.Uri + "\n" + account.ApiKey;
                SessionManager manager;
                if (!instances.TryGetValue(key, out manager))
                    instances[key] = manager = new SessionManager(account);
                return manager;
            }
        }

        public string GetSID()
        {
            // The first call logs in; later calls reuse the ID until ShutDown discards the
            // manager, and a null result makes the next call log in again.
            if (sid == null)
                sid = Auth(account).loginApiKey(account.ApiKey);
            return sid;
        }

        public static void ShutDown()
        {
            lock (instances)
            {
                // Only managers that logged in are logged out; if one logout throws, the remaining
                // logouts and the Clear are skipped.
                foreach (SessionManager manager in instances.Values)
                    if (manager.sid != null)
                        Auth(manager.account).logout(manager.sid);
                instances.Clear();
            }
        }

        internal static SoapAuthServiceService Auth(LDAccount account)
        {
            // Every call creates a new client aimed at the account's services/Auth address.
            return new SoapAuthServiceService { Url = Util.UrlCombine(account.Uri, "services/Auth") };
        }
    }

    public class DocumentLogic
    {
        /// <summary>The server feature that lets Office clients store and fetch documents.</summary>
        public const string OfficeClientFeature = "OfficeClient";
        private readonly LDAccount account;

        public DocumentLogic(LDAccount account) { this.account = account; }

        /// <summary>Logs in with the account's key and out again; false if the server refuses.</summary>
        public bool testConnection()
        {
            // Uses its own login rather than the cached session, so a test leaves SessionManager
            // untouched.
            SoapAuthServiceService auth = SessionManager.Auth(account);
            string sid = auth.loginApiKey(account.ApiKey);
            auth.logout(sid);
            // An empty or null session ID gives false; a server that answers with a SOAP fault
            // raises an exception instead.
            return !string.IsNullOrEmpty(sid);
        }

        public string getFolderPath(long folderId)
        {
            return Folders().getPath(SessionManager.GetInstance(account).GetSID(), folderId);
        }

        public List<LDFolder> getChildFolders(long folderId)
        {
            List<LDFolder> result = new List<LDFolder>();
            SoapFolderServiceService folders = Folders();
            // A null reply is treated as no children; Path receives only the folder's own name.
            foreach (WSFolder f in folders.listChildren(SessionManager.GetInstance(account).GetSID(), folderId) ?? new WSFolder[0])
                result.Add(new LDFolder { ID = f.id, Path = f.name });
            return result;
        }

        public LDFolder getRootFolder()
        {
            WSFolder root = Folders().getRootFolder(SessionManager.GetInstance(account).GetSID());
            return new LDFolder { ID = root.id, Path = root.name };
        }

        public WSSystemInfo GetSystemInfo()
        {
            // getInfo needs no session, so this works before any login.
            return System().getInfo();
        }

        public bool CheckFeatureEnabled()
        {
            return System().isFeatureEnabled(SessionManager.GetInstance(account).GetSID(), OfficeClientFeature);
        }

        private SoapFolderServiceService Folders()
        {
            return new SoapFolderServiceService { Url = Util.UrlCombine(account.Uri, "services/Folder") };
        }

        private SoapSystemServiceService System()
        {
            return new SoapSystemServiceService { Url = Util.UrlCombine(account.Uri, "services/System") };
        }
    }

    /// <summary>Reads documents and their files from the server.</summary>
    public class LDProxy2
    {
        private readonly LDAccount account;
        private readonly SoapDocumentServiceService service;

        public LDProxy2(LDAccount account)
        {
            this.account = account;
            service = new SoapDocumentServiceService { Url = Util.UrlCombine(account.Uri, "services/Document") };
        }

        /// <summary>
        /// Each access goes through SessionManager, so the first document call logs in.
        /// </summary>
        private string SID { get { return SessionManager.GetInstance(account).GetSID(); } }

        public LDDocument getDocument(long docId)
        {
            return ToDocument(service.getDocument(SID, docId));
        }

        public List<LDDocument> listDocuments(long folderId)
        {
            List<LDDocument> result = new List<LDDocument>();
            foreach (WSDocument doc in service.listDocuments(SID, folderId) ?? new WSDocument[0])
                result.Add(ToDocument(doc));
            return result;
        }

        public void getFile(long docId, Stream output, bool closeStream)
        {
            // The whole file is held in memory before it is written; the stream is closed only
            // when closeStream is true.
            byte[] content = service.getContent(SID, docId);
            output.Write(content, 0, content.Length);
            if (closeStream) output.Close();
        }

        public void getPDFConversion(long docId, Stream output)
        {
            byte[] pdf = service.getPdf(SID, docId);
            // The stream is always left open for the caller.
            output.Write(pdf, 0, pdf.Length);
        }

        public string getDownloadTicketLink(long docId)
        {
            return service.createDownloadTicket(SID, docId);
        }

        private LDDocument ToDocument(WSDocument doc)
        {
            // Passing this lets alias documents resolve their targets through the same client.
            return new LDDocument(this) { ID = doc.id, FileName = doc.fileName, DocRef = doc.docRef };
        }
    }

    public interface IFolderCache
    {
        List<LDFolder> GetItems();
        void Add(LDFolder folder);
    }

    /// <summary>The last n distinct folders used, newest first.</summary>
    public class FolderCache : IFolderCache
    {
        /// <summary>
        /// The single instance takes its size from the first GetInstance call; for example, after
        /// GetInstance(5), a later GetInstance(10) still returns a cache of 5.
        /// </summary>
        private static FolderCache instance;
        private readonly int size;
        private readonly List<LDFolder> items = new List<LDFolder>();

        private FolderCache(int size) { this.size = size; }

        public static FolderCache GetInstance(int size)
        {
            if (instance == null)
                instance = new FolderCache(size);
            return instance;
        }

        /// <summary>
        /// Returns a copy, so callers can't change the cache through it.
        /// </summary>
        public List<LDFolder> GetItems() { return new List<LDFolder>(items); }

        public void Add(LDFolder folder)
        {
            // Removing by ID before inserting moves a reused folder to the front: [A,B,C] with
            // size 3, adding B gives [B,A,C], then adding D gives [D,B,A].
            items.RemoveAll(f => f.ID == folder.ID);
            items.Insert(0, folder);
            if (items.Count > size)
                items.RemoveRange(size, items.Count - size);
        }
    }
}
