// Stand-in for the document server the add-in files into (the real one can't be had here).
// Usage: Server.exe <port> <apiKey> <dataDir> [feature ...]
// Speaks the SOAP calls LDOfficeCore makes at services/Auth, services/Folder, services/Document and
// services/System, and serves download tickets at download/<ticket>. Everything is kept under dataDir:
//   folders.txt  one folder per line: id, parent id, name (tab separated; seeded on first start)
//   docs/<id>/   document.xml (the document as sent, with its id) and the file's bytes
//   links.txt    one link per line: doc1, doc2, type
//   tickets.txt  one download ticket per line: ticket, document id
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

public class Server
{
    const string Ns = "urn:document-server";
    readonly string apiKey, dataDir;
    readonly HashSet<string> features, sessions = new HashSet<string>();

    public Server(string apiKey, string dataDir, IEnumerable<string> features)
    {
        this.apiKey = apiKey; this.dataDir = dataDir; this.features = new HashSet<string>(features);
        Directory.CreateDirectory(Path.Combine(dataDir, "docs"));
        if (!File.Exists(Folders))
            File.WriteAllText(Folders, "4\t0\tDefault\n5\t4\tProjects\n6\t4\tArchive\n");
    }

    string Folders { get { return Path.Combine(dataDir, "folders.txt"); } }
    string DocDir(long id) { return Path.Combine(dataDir, "docs", id.ToString()); }

    public static void Main(string[] args)
    {
        Server server = new Server(args[1], args[2], args.Skip(3));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Document server on port " + args[0] + ", data in " + Path.GetFullPath(args[2]));
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            try { server.Handle(ctx); }
            catch (Exception e) { Console.WriteLine(e); }
            ctx.Response.Close();
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath.Trim('/');
        byte[] body;
        if (path.StartsWith("download/"))
        {
            string line = Lines("tickets.txt").FirstOrDefault(l => l[0] == path.Substring(9)) is string[] t ? t[1] : null;
            if (line == null) { ctx.Response.StatusCode = 404; return; }
            string file = Directory.GetFiles(DocDir(long.Parse(line))).First(f => Path.GetFileName(f) != "document.xml");
            ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(file) + "\"");
            body = File.ReadAllBytes(file);
        }
        else
        {
            XmlDocument request = new XmlDocument();
            request.Load(ctx.Request.InputStream);
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            StringBuilder result = new StringBuilder();
            try { result.Append(Call(call, "http://" + ctx.Request.Url.Authority + "/")); }
            catch (Exception e)
            {
                ctx.Response.StatusCode = 500;
                result.Clear().Append("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Esc(e.Message) + "</faultstring><detail /></soap:Fault>");
            }
            if (ctx.Response.StatusCode != 500)
                result.Insert(0, "<" + call.LocalName + "Response xmlns=\"" + Ns + "\">").Append("</" + call.LocalName + "Response>");
            body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + result + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
        }
        ctx.Response.OutputStream.Write(body, 0, body.Length);
    }

    string Call(XmlElement call, string baseUrl)
    {
        Func<string, string> arg = name => call.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name).Select(e => e.InnerText).FirstOrDefault();
        if (call.LocalName == "loginApiKey")
        {
            if (arg("apiKey") != apiKey) throw new Exception("Invalid API key");
            string sid = Guid.NewGuid().ToString();
            sessions.Add(sid);
            return Ret(sid);
        }
        if (call.LocalName == "getInfo") return "<return><release>1.0-stand-in</release></return>";
        if (!sessions.Contains(arg("sid"))) throw new Exception("Invalid session");
        switch (call.LocalName)
        {
            case "logout": sessions.Remove(arg("sid")); return "";
            case "isFeatureEnabled": return Ret(features.Contains(arg("feature")) ? "true" : "false");
            case "getRootFolder": return Folder("return", Lines("folders.txt").First(f => f[1] == "0"));
            case "listChildren": return string.Concat(Lines("folders.txt").Where(f => f[1] == arg("folderId")).Select(f => Folder("return", f)));
            case "getPath": return Ret(FolderPath(arg("folderId")));
            case "create": return Create(call.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "document"), Convert.FromBase64String(arg("content") ?? ""));
            case "link":
                Document(long.Parse(arg("doc1"))); Document(long.Parse(arg("doc2")));
                File.AppendAllText(Path.Combine(dataDir, "links.txt"), arg("doc1") + "\t" + arg("doc2") + "\t" + arg("type") + "\n");
                return "";
            case "getDocument": return Rename(Document(long.Parse(arg("docId"))), "return");
            case "listDocuments":
                return string.Concat(Directory.GetDirectories(Path.Combine(dataDir, "docs")).Select(d => Document(long.Parse(Path.GetFileName(d))))
                    .Where(d => Field(d, "folderId") == arg("folderId")).Select(d => Rename(d, "return")));
            case "getContent": return Ret(Convert.ToBase64String(File.ReadAllBytes(Content(long.Parse(arg("docId"))))));
            case "getPdf": return Ret(Convert.ToBase64String(Pdf(File.ReadAllText(Content(long.Parse(arg("docId"))), Encoding.UTF8))));
            case "createDownloadTicket":
                Document(long.Parse(arg("docId")));
                string ticket = Guid.NewGuid().ToString("N");
                File.AppendAllText(Path.Combine(dataDir, "tickets.txt"), ticket + "\t" + arg("docId") + "\n");
                return Ret(baseUrl + "download/" + ticket);
        }
        throw new Exception("Unknown operation " + call.LocalName);
    }

    string Create(XmlElement doc, byte[] content)
    {
        string folder = Field(doc, "folderId");
        if (!Lines("folders.txt").Any(f => f[0] == folder)) throw new Exception("No folder " + folder);
        string fileName = Path.GetFileName(Field(doc, "fileName") ?? "");
        if (fileName == "") throw new Exception("No file name");
        long id = Directory.GetDirectories(Path.Combine(dataDir, "docs")).Select(d => long.Parse(Path.GetFileName(d))).DefaultIfEmpty(0).Max() + 1;
        Directory.CreateDirectory(DocDir(id));
        doc.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "id").InnerText = id.ToString();
        File.WriteAllText(Path.Combine(DocDir(id), "document.xml"), doc.OuterXml);
        File.WriteAllBytes(Path.Combine(DocDir(id), fileName), content);
        return doc.OuterXml;
    }

    XmlElement Document(long id)
    {
        string file = Path.Combine(DocDir(id), "document.xml");
        if (!File.Exists(file)) throw new Exception("No document " + id);
        XmlDocument d = new XmlDocument();
        d.Load(file);
        return d.DocumentElement;
    }

    string Content(long id) { return Path.Combine(DocDir(id), Path.GetFileName(Field(Document(id), "fileName"))); }

    static string Field(XmlElement e, string name)
    {
        return e.ChildNodes.OfType<XmlElement>().Where(c => c.LocalName == name).Select(c => c.InnerText).FirstOrDefault();
    }

    static string Rename(XmlElement e, string name)
    {
        return "<" + name + " xmlns=\"" + Ns + "\">" + e.InnerXml + "</" + name + ">";
    }

    string FolderPath(string id)
    {
        string[] f = Lines("folders.txt").FirstOrDefault(l => l[0] == id);
        if (f == null) throw new Exception("No folder " + id);
        return (f[1] == "0" ? "" : FolderPath(f[1])) + "/" + f[2];
    }

    IEnumerable<string[]> Lines(string file)
    {
        string path = Path.Combine(dataDir, file);
        return File.Exists(path) ? File.ReadAllLines(path).Where(l => l != "").Select(l => l.Split('\t')) : new string[0][];
    }

    static string Folder(string tag, string[] f)
    {
        return "<" + tag + "><id>" + f[0] + "</id><name>" + Esc(f[2]) + "</name><parentId>" + f[1] + "</parentId></" + tag + ">";
    }

    static string Ret(string value) { return "<return>" + Esc(value) + "</return>"; }

    static string Esc(string s) { return System.Security.SecurityElement.Escape(s); }

    /// <summary>A one-page PDF that shows the first lines of the text.</summary>
    static byte[] Pdf(string text)
    {
        StringBuilder content = new StringBuilder("BT /F1 10 Tf 40 800 Td 12 TL\n");
        foreach (string line in text.Split('\n').Take(60))
            content.Append("(" + new string(line.TrimEnd('\r').Where(c => c >= ' ' && c < 127).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
        content.Append("ET");
        string[] objects = {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
        List<int> offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
        foreach (int o in offsets) pdf.Append(o.ToString("D10") + " 00000 n \n");
        pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
