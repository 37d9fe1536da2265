/*
 * Defines SOAP clients and data classes for the server's Auth, Document, Folder and System
 * services. The clients are built on SoapHttpClientProtocol, with their Url set by the logic
 * layer. Each method passes the operation name and its arguments, in declared order, to Invoke and
 * casts element 0 of the returned array. All services use document/literal wrapped messages in the
 * shared namespace from ServerConfig, so the operation names, parameter names and element names
 * must match the server's.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.Xml.Serialization;

namespace LDOfficeCore.config
{
    public static class ServerConfig
    {
        /// <summary>XML namespace of the document server's SOAP services.</summary>
        public const string Namespace = "urn:document-server";
    }
}

namespace LDOfficeCore.Document
{
    using LDOfficeCore.config;

    public class WSAttribute
    {
        public string name;
        public string stringValue;
        public int type;
        public long intValue;
        /// <summary>
        /// Under the XmlSerializer *Specified convention, intValue is written only when this is
        /// true and is set when the element was read, so false means the element was absent rather
        /// than 0.
        /// </summary>
        [XmlIgnore] public bool intValueSpecified;
    }

    public class WSDocument
    {
        public long id;
        public string fileName;
        public long folderId;
        /// <summary>
        /// Uses the same convention: false means no folder was given, as distinct from folder 0.
        /// </summary>
        [XmlIgnore] public bool folderIdSpecified;
        public long templateId;
        [XmlIgnore] public bool templateIdSpecified;
        public int published;
        public string language;
        /// <summary>
        /// There is no Specified flag, so a missing element reads as 0, which LDDocument treats as
        /// a document that is not an alias.
        /// </summary>
        public long docRef;
        public WSAttribute[] attributes;
    }

    /// <summary>Client of services/Document.</summary>
    [WebServiceBinding(Namespace = ServerConfig.Namespace)]
    [SoapDocumentService(Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public class SoapDocumentServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The empty string sends an empty SOAPAction; the server selects the operation by the
        /// wrapper element name.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        public void create(string sid, ref WSDocument document, byte[] content)
        {
            // For a void method with a ref parameter, Invoke returns that parameter first, so the
            // caller's document is replaced by the server's version.
            document = (WSDocument)Invoke("create", new object[] { sid, document, content })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        public void link(string sid, long doc1, long doc2, string type)
        {
            // The reply carries no value, so the result array is ignored.
            Invoke("link", new object[] { sid, doc1, doc2, type });
        }

        /// <summary>
        /// The response element named "return" maps to the method's result.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public WSDocument getDocument(string sid, long docId)
        {
            return (WSDocument)Invoke("getDocument", new object[] { sid, docId })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public WSDocument[] listDocuments(string sid, long folderId)
        {
            return (WSDocument[])Invoke("listDocuments", new object[] { sid, folderId })[0];
        }

        /// <summary>
        /// Content travels as base64 text, so a file is held in memory both encoded and decoded.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return", DataType = "base64Binary")]
        public byte[] getContent(string sid, long docId)
        {
            return (byte[])Invoke("getContent", new object[] { sid, docId })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return", DataType = "base64Binary")]
        public byte[] getPdf(string sid, long docId)
        {
            return (byte[])Invoke("getPdf", new object[] { sid, docId })[0];
        }

        /// <summary>
        /// Returns the server's download ticket as a plain string.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public string createDownloadTicket(string sid, long docId)
        {
            return (string)Invoke("createDownloadTicket", new object[] { sid, docId })[0];
        }
    }

    /// <summary>Client of services/Auth.</summary>
    [WebServiceBinding(Namespace = ServerConfig.Namespace)]
    [SoapDocumentService(Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public class SoapAuthServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// The session ID returned here is the sid argument for every other service call.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public string loginApiKey(string apiKey)
        {
            return (string)Invoke("loginApiKey", new object[] { apiKey })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        public void logout(string sid)
        {
            Invoke("logout", new object[] { sid });
        }
    }

    public class WSFolder
    {
        public long id;
        public string name;
        public long parentId;
    }

    /// <summary>Client of services/Folder.</summary>
    [WebServiceBinding(Namespace = ServerConfig.Namespace)]
    [SoapDocumentService(Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public class SoapFolderServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Returns the single top folder that TreeForm builds from.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public WSFolder getRootFolder(string sid)
        {
            return (WSFolder)Invoke("getRootFolder", new object[] { sid })[0];
        }

        /// <summary>
        /// May return null, which the logic layer treats as an empty array.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public WSFolder[] listChildren(string sid, long folderId)
        {
            return (WSFolder[])Invoke("listChildren", new object[] { sid, folderId })[0];
        }

        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public string getPath(string sid, long folderId)
        {
            return (string)Invoke("getPath", new object[] { sid, folderId })[0];
        }
    }
}

namespace LDOfficeCore.LDSystem
{
    using LDOfficeCore.config;

    public class WSSystemInfo
    {
        public string release;
    }

    /// <summary>Client of services/System.</summary>
    [WebServiceBinding(Namespace = ServerConfig.Namespace)]
    [SoapDocumentService(Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public class SoapSystemServiceService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public WSSystemInfo getInfo()
        {
            // Sends an empty argument array, because getInfo takes no session.
            return (WSSystemInfo)Invoke("getInfo", new object[0])[0];
        }

        /// <summary>
        /// The reply is cast to bool, so it must contain a boolean value.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = ServerConfig.Namespace, ResponseNamespace = ServerConfig.Namespace)]
        [return: XmlElement("return")]
        public bool isFeatureEnabled(string sid, string feature)
        {
            return (bool)Invoke("isFeatureEnabled", new object[] { sid, feature })[0];
        }
    }
}
