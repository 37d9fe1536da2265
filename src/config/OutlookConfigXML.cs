/*
 * Keeps the add-in's connection and filing settings as one shared object backed by an XML file in
 * the user's roaming application data folder. The first access to Instance builds the object.
 * Construction creates the folder if needed. It then either writes the built-in defaults to a
 * missing or empty file through Save, or overlays those defaults with the values ReadConfig
 * parses. Callers read and change settings through properties, which touch only memory until Save
 * runs again. getAccount packs the current server address, key and language into an account
 * object.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using NLog;
using BelleLia.Resources;

namespace BelleLia.config
{
    public sealed class OutlookConfigXML
    {
        // Define the CONFIGURATION_FILE used to store our configuration
        private const String CONFIGURATION_FILE = "config.xml";

        /// <summary>
        /// Combined with the application data folder in the constructor; the escaped backslash
        /// makes this a two-level nested folder.
        /// </summary>
        public const String ADDIN_FOLDER_NAME = "SolviVo\\Outlook Add-In";

        //Used in Encrypt/Decrypt of the API key
        private const String SOLVIVO_ENCRYPT_PASSWORD = "<encryption-password>";

        /// <summary>
        /// Volatile, so that the unlocked check in Instance never sees a reference to an object
        /// another thread has not finished constructing.
        /// </summary>
        private static volatile OutlookConfigXML instance;
        private static object syncRoot = new Object();

        // Our logger instance
        private static Logger log = LogManager.GetCurrentClassLogger();

        // Default values
        private String uri = "http://127.0.0.1:8080/";
        /// <summary>
        /// Stays empty until a key is read from the file or set; IsEmptyConfiguration treats an
        /// empty value as unconfigured.
        /// </summary>
        private String apiKey = "";
        /// <summary>
        /// Neither Save nor ReadConfig touches this field, so it returns to 1 each time the object
        /// is created.
        /// </summary>
        private int templateID = 1;
        private long folderIDLong = 4;
        private long wfolderIDLong = 4;
        private String language = "en";
        private String solvivoFolder = "/Default";
        private String solvivoWFolder = "/Default";
        private bool titleCompEnabled = false;
        private String titleCompSchema = "{sender} {from} {subject} {date} {time}";

        private String configPath = "";

        /// <summary>
        /// Full path of the settings file, set once in the constructor and used by both ReadConfig
        /// and Save.
        /// </summary>
        public String configFilename = "";

        private bool attachmentSelectionEnabled = false;

        //Constructor
        private OutlookConfigXML()
        {
            //Read configuration file
            String dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            configPath = Path.Combine(dataPath, ADDIN_FOLDER_NAME);
            configFilename = Path.Combine(configPath, CONFIGURATION_FILE);

            //If the file doesn't exist or if it's empty create a new config file
            if (!Directory.Exists(configPath))
            {
                // CreateDirectory also creates any missing intermediate folder, so both levels of
                // the folder name appear at once.
                Directory.CreateDirectory(configPath);
            }

            FileInfo configInfo = new FileInfo(configFilename);
            // A zero-length file holds no settings, so it is handled like a missing one and
            // overwritten with the field defaults.
            if (!configInfo.Exists || configInfo.Length == 0)
            {
                Save();
            } 
            else 
            {
                ReadConfig();
            }
        }

        public static OutlookConfigXML Instance
        {
            get
            {
                // The first test skips the lock once the object exists; the second test, inside
                // the lock, ensures that two threads racing past the first test construct only one
                // instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new OutlookConfigXML();
                    }
                }

                return instance;
            }
        }
        
        /// <summary>
        /// Streams through the file node by node and copies each known element's text over the
        /// matching default field.
        /// </summary>
        private void ReadConfig() 
        {
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(configFilename);
                // With no resolver, the reader does not fetch external DTDs or entities that the
                // file references.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            String name = reader.Name;
                            // The root element carries no value of its own, so the loop moves on
                            // to the next node, which is its first child.
                            if (name == "solvivo")
                            {
                                continue;
                            }

                            // ReadString returns the element's text and leaves the reader at the
                            // end tag; for an empty element, such as an apiKey written without
                            // text, it returns an empty string.
                            String value = reader.ReadString();
                            // Matching is by name, so the order in which Save writes the elements
                            // does not matter, and unknown elements are ignored.
                            switch (name)
                            {
                                case "uri":
                                    this.uri = value;
                                    break;
                                case "folderID":
                                    // A non-numeric value throws and ends the whole read in the
                                    // catch below; fields parsed before it keep their file values,
                                    // and later ones keep their defaults.
                                    this.folderIDLong = Int64.Parse(value);
                                    break;
                                case "folder":
                                    this.solvivoFolder = value;
                                    break;
                                case "language":
                                    this.language = value;
                                    break;
                                case "apiKey":
                                    // An empty key keeps the default empty string instead of being
                                    // passed to decryption.
                                    if (value != null && value != "")
                                    {
                                        this.apiKey = LDOfficeCore.util.Crypt.DecryptString(value, SOLVIVO_ENCRYPT_PASSWORD);
                                    }
                                    break;
                                case "titleCompEnabled":
                                    // Accepts the "True" or "False" text that Save writes through
                                    // bool.ToString, ignoring case.
                                    this.titleCompEnabled = Boolean.Parse(value);
                                    break;
                                case "titleCompSchema":
                                    this.titleCompSchema = value;
                                    break;
                                case "wfolderID":
                                    this.wfolderIDLong = Int64.Parse(value);
                                    break;
                                case "wfolder":
                                    this.solvivoWFolder = value;
                                    break;
                                case "attachmentSelectionEnabled":
                                    this.attachmentSelectionEnabled = Boolean.Parse(value);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case XmlNodeType.Text:
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            } 
            catch (Exception e) 
            {
                // Parse and I/O errors are shown in a dialog instead of being rethrown, so
                // construction still finishes with whatever values were read.
                MessageBox.Show("Exception reading in config: " + e);
            }
            finally
            {
                // Releases the file handle on success and on failure alike.
                if (reader != null) reader.Close();
            }
        }

        /// <summary>
        /// Rewrites the whole file from the current field values; FileMode.Create truncates any
        /// existing file, so every setting is written on each save.
        /// </summary>
        internal void Save()
        {
            FileStream fileStream = new FileStream(this.configFilename, FileMode.Create, FileAccess.Write);
            // WriteStartDocument puts this encoding into the XML declaration, so ReadConfig
            // decodes the file with the same encoding.
            XmlTextWriter writer = new XmlTextWriter(fileStream, Encoding.Default);

            // Use indenting for readability.
            writer.Formatting = Formatting.Indented;

            // Start the Xml Document
            writer.WriteStartDocument();

            // Write the root element
            writer.WriteStartElement("solvivo");

            writer.WriteStartElement("uri");
            writer.WriteString(this.uri);
            writer.WriteEndElement();

            writer.WriteStartElement("folderID");
            writer.WriteString(folderIDLong.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("folder");
            writer.WriteString(this.solvivoFolder);
            writer.WriteEndElement();

            writer.WriteStartElement("apiKey");
            // A null key produces an empty element, which ReadConfig skips, so a null key reloads
            // as an empty string.
            if (this.apiKey != null)
            {
                writer.WriteString(LDOfficeCore.util.Crypt.EncryptString(this.apiKey, SOLVIVO_ENCRYPT_PASSWORD));
            }
            writer.WriteEndElement();

            writer.WriteStartElement("language");
            writer.WriteString(this.language);
            writer.WriteEndElement();

            writer.WriteStartElement("titleCompEnabled");
            writer.WriteString(this.titleCompEnabled.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("titleCompSchema");
            writer.WriteString(this.titleCompSchema);
            writer.WriteEndElement();

            writer.WriteStartElement("wfolderID");
            writer.WriteString(wfolderIDLong.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("wfolder");
            writer.WriteString(this.solvivoWFolder);
            writer.WriteEndElement();

            writer.WriteStartElement("attachmentSelectionEnabled");
            writer.WriteString(this.attachmentSelectionEnabled.ToString());
            writer.WriteEndElement();

            // Closes the root element; each child above was closed on its own.
            writer.WriteFullEndElement();

            // End the Xml document
            writer.WriteEndDocument();
            // The writer buffers its text, so it must be flushed before the underlying stream is
            // closed, or the tail of the document is lost.
            writer.Flush();
            fileStream.Close();
        }

        public String ApiKey
        {
            get { return this.apiKey; }
            set { this.apiKey = value; }
        }

        public String Uri
        {
            get { return this.uri; }
            set { this.uri = value; }
        }

        public Boolean IsEmptyConfiguration()
        {
            // A new file written with the defaults has an empty key, so this reports true until a
            // key is set.
            return ApiKey.Equals("") || Uri.Equals("");
        }

        public int TemplateID
        {
            get { return this.templateID; }
            set { this.templateID = value; }
        }

        public long FolderID
        {
            get { return this.folderIDLong; }
            set { this.folderIDLong = value; }
        }

        public long WFolderID
        {
            get { return this.wfolderIDLong; }
            set { this.wfolderIDLong = value; }
        }

        public String SolvivoFolder
        {
            get { return this.solvivoFolder; }
            set { this.solvivoFolder = value; }
        }

        public String SolvivoWFolder
        {
            get { return this.solvivoWFolder; }
            set { this.solvivoWFolder = value; }
        }

        public string Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        public bool TitleCompEnabled
        {
            get { return this.titleCompEnabled; }
            set { this.titleCompEnabled = value; }
        }

        public String TitleCompSchema
        {
            get { return this.titleCompSchema; }
            set { this.titleCompSchema = value; }
        }

        public bool AttachmentSelectionEnabled
        {
            get { return this.attachmentSelectionEnabled; }
            set { this.attachmentSelectionEnabled = value; }
        }

        public LDOfficeCore.bean.LDAccount getAccount()
        {
            // Builds a new account on every call from the current values, so later property
            // changes do not reach accounts already returned.
            return new LDOfficeCore.bean.LDAccount(this.Uri, this.ApiKey, Language);
        }
    }
}
