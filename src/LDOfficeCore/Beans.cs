/*
 * Holds account, folder and document data; a document keeps the proxy that created it so an alias
 * can fetch the document it points to.
 */
using LDOfficeCore.logic;

namespace LDOfficeCore.bean
{
    public class LDAccount
    {
        /// <summary>
        /// Defaults the language to "en"; Uri and ApiKey stay null until they are set.
        /// </summary>
        public LDAccount() { Language = "en"; }
        public LDAccount(string uri, string apiKey, string language)
        {
            Uri = uri; ApiKey = apiKey; Language = language;
        }
        public string Uri { get; set; }
        public string ApiKey { get; set; }
        public string Language { get; set; }
    }

    public class LDFolder
    {
        public long ID { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Returning Path makes a folder display by its name in lists.
        /// </summary>
        public override string ToString() { return Path; }
    }

    public class LDDocument
    {
        private readonly LDProxy2 proxy;
        public LDDocument(LDProxy2 proxy) { this.proxy = proxy; }
        public long ID { get; set; }
        public string FileName { get; set; }
        /// <summary>ID of the document an alias points to, 0 for a real document.</summary>
        public long DocRef { get; set; }
        public bool IsAlias() { return DocRef != 0; }
        /// <summary>
        /// Call this only when IsAlias is true; it asks the server, through the creating proxy, for
        /// the document with ID DocRef.
        /// </summary>
        public LDDocument GetRealDocument() { return proxy.getDocument(DocRef); }
    }
}
