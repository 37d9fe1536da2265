/*
 * Moves Outlook mail into a document service through a SOAP client, and brings stored documents
 * back into messages. Each import entry point checks the configuration, calls initServices, gets a
 * session ID and stops unless CheckFeatureEnabled agrees. Only then do ImportEmail and
 * ImportSingleMailAttachments upload through documentService. Messages and attachments are written
 * to a temp folder, read back as bytes, uploaded with metadata and deleted. AttachFromLD works the
 * other way, downloading documents into temp files that it attaches to an open message. The cached
 * feature answer, the temp path, the client and the attachment-selection switch are instance state
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Resources;
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Outlook;

using NLog;

using LDOfficeCore.util;
using LDOfficeCore.Document;
using LDOfficeCore.config;
using LDOfficeCore.bean;

using Exception = System.Exception;

namespace BelleLia
{
    /// <summary>
    /// Each instance keeps its own client, caches and switches, so the feature answer and the temp
    /// path are worked out once per instance, not once per call.
    /// </summary>
    public class SolviVoAddIn 
    {
        // create a logger for this type of Object
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// GetTempDirPath fills this lazily with the full path of the add-in's folder under the
        /// user temp directory. It is null until first use.
        /// </summary>
        private string tempDirPath = null;
        /// <summary>
        /// Every user-facing message and caption in this class is looked up here by key.
        /// </summary>
        private ResourceManager resources = new ResourceManager(typeof(Resources.OutlookStrings));

        /// <summary>
        /// Compiled once in the constructor and used by FilterFilenameWR to strip characters that a
        /// file name may not contain.
        /// </summary>
        Regex removeInvalidChars;
        /// <summary>
        /// Each initServices call replaces this client. ImportEmail and ImportSingleMailAttachments
        /// use it directly, so initServices must run before either of them.
        /// </summary>
        LDOfficeCore.Document.SoapDocumentServiceService documentService;
        public SolviVoAddIn()
        {
            // Builds one bracketed character class from every invalid file-name character, escaped
            // so that a backslash among them is read as a literal.
            string regexstr = String.Format(
                "[{0}]", Regex.Escape(new String(Path.GetInvalidFileNameChars()))
            );
            // Compiled makes the first construction slower in exchange for faster repeated Replace
            // calls, which happen for every file name handled.
            removeInvalidChars = new Regex(regexstr, RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Holds the same numeric codes as Outlook's own body-format enumeration, from unspecified
        /// (0) to rich text (3).
        /// </summary>
        private enum BodyFormat
        {
            olFormatUnspecified = 0,
            olFormatPlain = 1,
            olFormatHTML = 2,
            olFormatRichText = 3
        }

        //#####################################################

        private bool featureCheckPerformed = false;
        /// <summary>
        /// featureCheckPerformed becomes true only after the server has answered, and
        /// featureEnabled then holds that answer. Both last for the life of the instance.
        /// </summary>
        private bool featureEnabled = false;

        /// <summary>
        /// Read by ImportSingleMailAttachments. True shows a picker and imports only the picked
        /// files; false imports everything except names starting with ATT0. Each entry point that
        /// imports attachments first overwrites this value from the configuration.
        /// </summary>
        private bool attachmentSelectionEnabled = true;

        /// <summary>
        /// Imports every mail item selected in every open explorer and returns how many it counted.
        /// Both collections are COM collections indexed from 1, so the loops run from 1 to Count.
        /// Selected objects that are not _MailItem are skipped and not counted. ImportEmail flags
        /// and uploads each mail, and the new document ID is not used here.
        /// </summary>
        public int ImportEmails(Explorers explorers, BelleLia.config.OutlookConfigXML configXML, long targetFolderID, bool suppressResultMB, string docTitle)
        {
            // Counts the mails attempted. It is increased before the upload so that the COM
            // failure branch can take back the one that failed.
            int emailNumber = 0;
            String SID = "";
            try {
                if (configXML.IsEmptyConfiguration()) {
                    throw new Exception(resources.GetString("error_configuration_empty"));
                }

                LDAccount account = configXML.getAccount();
                initServices(account);
                // The session ID comes from the per-account SessionManager and is passed to every
                // upload in this run.
                SID = LDOfficeCore.logic.SessionManager.GetInstance(account).GetSID();

                // Returning 0 here skips the result box, because CheckFeatureEnabled has already
                // shown its own warning.
                if (!CheckFeatureEnabled(account))
                    return 0;

                for (int i = 1; i <= explorers.Count; i++) {
                    Explorer myExplorer = explorers[i];
                    for (int y = 1; y <= myExplorer.Selection.Count; y++) {

                        Object selected = myExplorer.Selection[y];
                        if (selected is _MailItem) {
                            emailNumber++;
                            _MailItem myMailItem = (_MailItem) selected;
                            try {
                                long importedDocumentID;
                                ImportEmail(myMailItem, configXML, targetFolderID, SID, docTitle, true, out importedDocumentID);
                            }
                            catch (System.Runtime.InteropServices.COMException) {
                                // A COMException from any Outlook call inside ImportEmail stops
                                // the whole run with a save error. Mails already uploaded stay
                                // uploaded. The return value leaves out the failed mail: failing
                                // on the third mail returns 2, and no result box is shown.
                                System.Windows.Forms.MessageBox.Show(resources.GetString("CannotSaveEmailLocallyMessage"), resources.GetString("CannotSaveEmailLocallyHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return --emailNumber;
                            }
                        }
                    }
                }
                // The result box comes once, after all explorers, with the total.
                if (!suppressResultMB) {
                    // With nothing selected the count stays 0, and the user gets a warning instead
                    // of the success message.
                    if (emailNumber > 0) {
                        System.Windows.Forms.MessageBox.Show(String.Format(resources.GetString("email_successful_imported"), emailNumber));
                    }
                    else {
                        System.Windows.Forms.MessageBox.Show(resources.GetString("error_mail_not_selected"), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception e) {
                // Any other failure ends the run, including an empty configuration, a failed
                // session or a non-COM upload error. The count reached so far is still returned
                // below.
                log.Error(e, "Exception in ImportEmail");
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return emailNumber;
        }

        /**
         * checks if the server allows to do the requested operation.
         * 
         * If the save request is not allowed, a messages is shown to the
         * user.
         * ===================================================================*/
        private bool CheckFeatureEnabled(LDAccount account) {
            // Only a successful server call sets featureCheckPerformed, so after an error the
            // check is tried again on the next call. Once cached, the answer is reused for
            // whatever account is passed later.
            if (!featureCheckPerformed) {
                try {
                    LDOfficeCore.logic.DocumentLogic docLogic = new global::LDOfficeCore.logic.DocumentLogic(account);
                    featureEnabled = docLogic.CheckFeatureEnabled();
                    featureCheckPerformed = true;
                }
                catch (Exception ex) {
                    // On error the message is shown here and featureEnabled keeps its earlier
                    // value (false on first use), so the warning below also appears.
                    log.Error(ex, "Error in CheckFeatureEnabled");
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            // This warning is shown on every call while the feature is off, not only when the
            // check first runs.
            if (!featureEnabled) {
                MessageBox.Show(
                    resources.GetString("FeatureCheckFailedMessage"),
                    resources.GetString("Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }

            return featureEnabled;
        }

        //---------------------------------------------------

        private void setStandardMetadata(_MailItem mailItem, ref WSDocument doc, BelleLia.config.OutlookConfigXML configXML) {
            // Does nothing unless title composition is on. When it is on, it fills doc.fileName
            // from configXML.TitleCompSchema by replacing placeholders. Errors while composing are
            // only logged; the outer catch shows the metadata error box for anything else.
            try {
                if (configXML.TitleCompEnabled) {
                    try {
                        string dateStr = "";
                        string timeStr = "";
                        // SentOn is used only once the item has been sent; otherwise the creation
                        // time is used. setExtendedMetadata makes the same choice for sentdate.
                        if (mailItem.Sent) {
                            dateStr = mailItem.SentOn.ToString("yyyy-MM-dd");
                            // HH_mm uses an underscore instead of a colon, so 14:05 becomes 14_05
                            // and the title carries no colon into the file name.
                            timeStr = mailItem.SentOn.ToString("HH_mm");
                        }
                        else {
                            dateStr = mailItem.CreationTime.ToString("yyyy-MM-dd");
                            timeStr = mailItem.CreationTime.ToString("HH_mm");
                        }

                        string titleStr = configXML.TitleCompSchema;
                        // A missing sender name removes the {sender} placeholder instead of
                        // leaving it in the title.
                        if (!string.IsNullOrEmpty(mailItem.SenderName)) {
                            titleStr = titleStr.Replace("{sender}", mailItem.SenderName);
                        }
                        else {
                            titleStr = titleStr.Replace("{sender}", "");
                        }

                        // {from} is resolved like the from attribute in setExtendedMetadata. An
                        // existing address is kept; otherwise the Exchange SMTP lookup is tried,
                        // and after that the sending account's display name.
                        string fromAddress = mailItem.SenderEmailAddress;
                        if (!string.IsNullOrEmpty(fromAddress)) {
                            // A value with no @-address in it, such as an Exchange directory name,
                            // goes through the fallbacks below.
                            if (!CheckContainsEmailAddress(fromAddress)) {
                                if (mailItem.SenderEmailType == "EX") {
                                    // Lookup failures are swallowed so that the display-name
                                    // fallback still runs.
                                    try { fromAddress = GetSenderSMTPAddress(mailItem); }
                                    catch { };
                                }
                                // SendUsingAccount may be null for received items; the sender
                                // is then left empty.
                                if (string.IsNullOrEmpty(fromAddress) && mailItem.SendUsingAccount != null)
                                    fromAddress = mailItem.SendUsingAccount.DisplayName;
                            }

                            // Turns a null from the lookup into an empty string. When
                            // SenderEmailAddress itself is null this block is skipped and the
                            // Replace below receives null, which in .NET removes the placeholder
                            // all the same.
                            if (string.IsNullOrEmpty(fromAddress))
                                fromAddress = "";
                        }

                        titleStr = titleStr.Replace("{from}", fromAddress);
                        // A null subject likewise removes {subject}. Example: the schema "{sender}
                        // - {subject} {time}" with sender Ann, subject Report and time 14_05 gives
                        // "Ann - Report 14_05".
                        titleStr = titleStr.Replace("{subject}", mailItem.Subject);
                        titleStr = titleStr.Replace("{date}", dateStr);
                        titleStr = titleStr.Replace("{time}", timeStr);

                        // Trimming removes the spaces left where an empty placeholder stood at
                        // either end. For example, "{sender} {subject}" with no sender becomes
                        // "Report" and not " Report".
                        if (!string.IsNullOrEmpty(titleStr)) {
                            titleStr = titleStr.Trim();
                        }

                        // This composed title never goes through FilterFilenameWR. ImportEmail
                        // later appends .msg to it and swaps colons, such as one from a subject
                        // like "Re: x", for underscores.
                        doc.fileName = titleStr;
                    }
                    catch (Exception e) {
                        log.Error(e, "[setStandardMetadata] errore title composition");
                    }
                }
            }
            catch (Exception e) {
                log.Error(e, "Exception in setStandardMetadata");
                System.Windows.Forms.MessageBox.Show(resources.GetString("CouldNotSaveMetadataMessage"), resources.GetString("CouldNotSaveMetadataHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Sets the document's template and a fixed array of seven attributes, in this order: from,
        /// sendername, to, cc, subject, sentdate, attachments. If an exception occurs, the metadata
        /// error box is shown and doc.attributes is left unset. The template ID stays assigned, and
        /// the upload in ImportEmail still goes ahead.
        /// </summary>
        private void setExtendedMetadata(_MailItem mailItem, ref WSDocument doc, int templateID) {
            try {
                doc.templateId = templateID;
                // The Specified flag is what makes the SOAP serializer send templateId at all.
                // folderId and intValue follow the same pattern.
                doc.templateIdSpecified = true;

                WSAttribute[] attrs = new WSAttribute[7];
                //FROM
                attrs[0] = new WSAttribute();
                attrs[0].name = "from";
                attrs[0].stringValue = "";
                // Uses the same fallback chain as {from} in setStandardMetadata. The attribute
                // stays empty when every step yields nothing.
                string fromAddress = mailItem.SenderEmailAddress;
                if (!string.IsNullOrEmpty(fromAddress)) {
                    if (!CheckContainsEmailAddress(fromAddress)) {
                        if (mailItem.SenderEmailType == "EX") {
                            try { fromAddress = GetSenderSMTPAddress(mailItem); }
                            catch { };
                        }
                        if (string.IsNullOrEmpty(fromAddress) && mailItem.SendUsingAccount != null)
                            fromAddress = mailItem.SendUsingAccount.DisplayName;
                    }
                }
                if (!string.IsNullOrEmpty(fromAddress)) {
                    attrs[0].stringValue = fromAddress;
                }

                //SenderName
                attrs[1] = new WSAttribute();
                attrs[1].name = "sendername";
                attrs[1].stringValue = "";
                if (!string.IsNullOrEmpty(mailItem.SenderName)) {
                    attrs[1].stringValue = mailItem.SenderName;
                }

                //TO
                List<string> to = new List<string>();
                List<string> cc = new List<string>();

                StringComparer comparer = StringComparer.OrdinalIgnoreCase;
 
                // Only To and CC recipients are collected. BCC and any other type fall through the
                // switch and are dropped.
                for (int i = 1; i <= mailItem.Recipients.Count; i++) {
                    Recipient recipient = mailItem.Recipients[i];
                    switch (recipient.Type) {

                        //TO
                        case (int) OlMailRecipientType.olTo:
                            // A recipient whose Address already contains an email-shaped string is
                            // kept as it is.
                            if (CheckContainsEmailAddress(recipient.Address)) {
                                to.Add(recipient.Address);
                            }
                            else {
                                string tempAddress = "";
                                // Only addresses that contain exchangelabs, in any letter case,
                                // are looked up through the SMTP property. Any other address
                                // without an @ skips the lookup.
                                if(recipient.Address.ToLower().Contains("exchangelabs"))
                                    tempAddress = GetSMTPAddressForRecipient(recipient);
                                // When no SMTP address is found, the item's whole To display line
                                // is added in place of this one recipient. That line can therefore
                                // appear once for each unresolved recipient.
                                if(!string.IsNullOrEmpty(tempAddress))
                                    to.Add(tempAddress);
                                else 
                                    to.Add(mailItem.To);
                            }
                            break;

                        //Cc
                        case (int) OlMailRecipientType.olCC:
                            if (CheckContainsEmailAddress(recipient.Address)) {
                                cc.Add(recipient.Address);
                            }
                            else {
                                string tempAddress = "";
                                // Follows the same rules as the To branch, falling back to the
                                // item's whole CC line.
                                if(recipient.Address.ToLower().Contains("exchangelabs"))
                                    tempAddress = GetSMTPAddressForRecipient(recipient);
                                if(!string.IsNullOrEmpty(tempAddress))
                                    cc.Add(tempAddress);
                                else 
                                    cc.Add(mailItem.CC);
                            }
                            break;
                    }
                    
                }
                               
               
                
                String tmp_to = "";
                // Joins the entries with ", ", so [A, B] gives "A, B". With no recipients the
                // result is an empty string.
                foreach (string item in to) {
                    if (tmp_to == "")
                        tmp_to = item;
                    else
                        tmp_to = tmp_to + ", " + item;
                }
                attrs[2] = new WSAttribute();
                attrs[2].name = "to";
                attrs[2].stringValue = tmp_to;

                //CC
                String tmp_cc = "";
                foreach (string item in cc) {
                    if (tmp_cc == "")
                        tmp_cc = item;
                    else
                        tmp_cc = tmp_cc + ", " + item;
                }
                attrs[3] = new WSAttribute();
                attrs[3].name = "cc";
                attrs[3].stringValue = tmp_cc;

                //SUBJECT
                attrs[4] = new WSAttribute();
                attrs[4].name = "subject";
                attrs[4].stringValue = "";
                if (!string.IsNullOrEmpty(mailItem.Subject)) {
                    // Characters outside the Basic Multilingual Plane, such as emoji, are stripped
                    // from the subject attribute but not from the title composed in
                    // setStandardMetadata.
                    attrs[4].stringValue = filter4BytesChars(mailItem.Subject);
                }
                //SENT DATE
                attrs[5] = new WSAttribute();
                attrs[5].name = "sentdate";
                attrs[5].stringValue = "";
                if (mailItem.Sent) {
                    // Uses the default DateTime.ToString, so the text follows the current culture
                    // rather than a fixed format.
                    attrs[5].stringValue = mailItem.SentOn.ToString();
                }
                else {
                    attrs[5].stringValue = mailItem.CreationTime.ToString();
                }
                //attachments
                attrs[6] = new WSAttribute();
                attrs[6].name = "attachments";
                // This attribute carries a number instead of a string, marked by type 5 and
                // intValueSpecified.
                attrs[6].type = 5;
                // emailHasAttachments yields only 0 or 1, so this is a yes/no flag and not a
                // count.
                attrs[6].intValue = emailHasAttachments(mailItem);
                attrs[6].intValueSpecified = true;

                //assign attributes
                doc.attributes = attrs;
            }
            catch (Exception e) {
                log.Error(e, "Exception in setExtendedMetadata");
                System.Windows.Forms.MessageBox.Show(resources.GetString("CouldNotSaveMetadataMessage"), resources.GetString("CouldNotSaveMetadataHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static bool CheckContainsEmailAddress(string emailAddress) {
            Regex emailRegex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
            MatchCollection emailMatches = emailRegex.Matches(emailAddress);

            // The loop body runs at most once, because finding the first match is enough to answer
            // true.
            foreach (Match emailMatch in emailMatches) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stricter than CheckContainsEmailAddress: the whole string must be one token with a
        /// single @, a dot after it and no whitespace. A match that exceeds the 500 ms timeout
        /// counts as no match.
        /// </summary>
        public static bool CheckContainsEmailAddress02(string email) {
            try {
                return Regex.IsMatch(email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(500));
            }
            catch (RegexMatchTimeoutException) {
                return false;
            }
        }
        /// <summary>
        /// Resolves the sender's SMTP address. Exchange users are resolved through the Exchange
        /// user object, and other Exchange entry types through the SMTP MAPI property. Non-Exchange
        /// senders get SenderEmailAddress back unchanged. It returns null when an Exchange sender
        /// has no Sender entry or no Exchange user, and callers catch its exceptions.
        /// </summary>
        private string GetSenderSMTPAddress(_MailItem mail) {
            // The property tag string that PropertyAccessor.GetProperty takes to read an entry's
            // SMTP address.
            String PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            if (mail == null) throw new ArgumentNullException();

            //check if sender is internal (Exchange)
            if (mail.SenderEmailType == "EX") {
                AddressEntry sender = mail.Sender;
                if (sender != null) {
                    //Only ExchangeUser AddressEntries have the
                    //GetExchangeUser method.
                    if (sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                        || sender.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry) {
                        ExchangeUser exchUser = sender.GetExchangeUser();
                        if (exchUser != null) return exchUser.PrimarySmtpAddress;
                    }
                    else //use the PropertyAccessor object
                    {
                        // Exchange entries that are not users, such as distribution lists, end up
                        // here. "as string" gives null when the property value is not a string.
                        return sender.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                    }
                }
            }
            else { //external, so just return the email address.
                return mail.SenderEmailAddress;
            }
            return null; //failure
        }
        /// <summary>
        /// Reads the same SMTP property as GetSenderSMTPAddress, but from a recipient. Any failure,
        /// including a missing property, returns null, and the caller then falls back to the To or
        /// CC line.
        /// </summary>
        private string GetSMTPAddressForRecipient(Recipient recipient) {
            try {
                Microsoft.Office.Interop.Outlook.PropertyAccessor pa = recipient.PropertyAccessor;
                String PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
                return pa.GetProperty(PR_SMTP_ADDRESS).ToString();
            }
            catch(Exception){
                return null;
            }
        }

        /// <summary>
        /// Removes every UTF-16 surrogate code unit, which drops the characters that need four
        /// bytes in UTF-8: "Hi" followed by an emoji becomes "Hi". Null and empty input pass
        /// through unchanged, and on error the input is returned as it was.
        /// </summary>
        private string filter4BytesChars(string p) {
            if(string.IsNullOrEmpty(p)) return p;
            try {
                p = new string(p.Where(x => !char.IsSurrogate(x)).ToArray());
            } catch(Exception e) {
                log.Warn(e, "Error filtering 4 bytes chars for MySQL");
            }
            return p;
        }

        /// <summary>
        /// Returns 1 as soon as it finds an attachment whose file name does not start with ATT0,
        /// and 0 otherwise. The break stops the count at one, and an item that has only
        /// ATT0-prefixed files counts as having none.
        /// </summary>
        private long emailHasAttachments(_MailItem mailItem) {
            int attachmentsCount = 0;
            if (mailItem.Attachments.Count > 0) {
                for (int j = 1; j <= mailItem.Attachments.Count; j++) {
                    Attachment attachment = mailItem.Attachments[j];
                    if (attachment.FileName.StartsWith("ATT0")) { //is embedded
                        continue;
                    }
                    attachmentsCount++;
                    break;
                }
            }
            return attachmentsCount;
        }

        /// <summary>
        /// Creates a fresh SOAP client on every call and points it at the account URI joined with
        /// services/Document. Failures are logged and rethrown to the calling import, which shows
        /// the message.
        /// </summary>
        public void initServices(LDAccount ldConn) {
            try {
                this.documentService = new SoapDocumentServiceService();
                this.documentService.Url = Util.UrlCombine(ldConn.Uri, "services/Document");
            }
            catch (Exception e) {
                log.Error(e, "Exception initServices");
                throw e;
            }
        }

        /// <summary>
        /// A thin wrapper: any exception from the proxy reaches the catch in AttachFromLD.
        /// </summary>
        private LDOfficeCore.bean.LDDocument GetDocumentFromLD(LDOfficeCore.logic.LDProxy2 ldProxy, long docID) {
            return ldProxy.getDocument(docID);
        }
    
        /// <summary>
        /// Streams the document into the caller's open stream and reports failure as false instead
        /// of throwing. The caller still owns the stream and closes it.
        /// </summary>
        private bool GetFileFromLD(LDOfficeCore.logic.LDProxy2 ldProxy, long docID, System.IO.FileStream fileStream) {
            try {
                ldProxy.getFile(docID, fileStream, false);
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lets the user pick stored documents and brings them into currentItem in one of three
        /// ways, chosen by the browser's check boxes. They can come as PDF conversions, as
        /// download-ticket hyperlinks typed into the body, or as the original files. Files pass
        /// through the temp folder first, and attaching and cleanup happen in a second loop after
        /// all downloads. Errors are logged and rethrown.
        /// </summary>
        public void AttachFromLD(MailItem currentItem, LDOfficeCore.form.ExplorerForm attachmentsBrowser) {
            try {
                attachmentsBrowser.Text = resources.GetString("AttachmentBrowserHeader");
                attachmentsBrowser.TopMost = true;
                // Cancelling the browser, or confirming with nothing selected, returns without
                // touching the message.
                if (attachmentsBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    if(attachmentsBrowser.SelectionForOpen == null || (attachmentsBrowser.SelectionForOpen.Length == 0))
                        return;

                    long[] ldDocIDSelection = attachmentsBrowser.SelectionForOpen;
                    String[] filesNamesToDownload = new string[ldDocIDSelection.Length];
                    // The proxy does the downloads, while initServices and CheckFeatureEnabled
                    // below only gate the operation; the gate runs before any download.
                    LDOfficeCore.logic.LDProxy2 ldProxy = new global::LDOfficeCore.logic.LDProxy2(attachmentsBrowser.Account);

                    initServices(attachmentsBrowser.Account);
                    bool featureEnabled = CheckFeatureEnabled(attachmentsBrowser.Account);

                    if (!featureEnabled)
                        return;

                    for (int k = 0; k < ldDocIDSelection.Length; k++) {
                        long docID = ldDocIDSelection[k];
                        //1) get ld doc
                        LDDocument ldDoc = GetDocumentFromLD(ldProxy, docID);

                        // An alias is swapped for the document it points to, so the names and IDs
                        // below come from the real document.
                        if (ldDoc != null && ldDoc.IsAlias()) {
                            ldDoc = ldDoc.GetRealDocument();
                        }

                        // PDF conversion wins when both boxes are ticked; ticket mode runs only
                        // when it is off.
                        if (attachmentsBrowser.checkBoxAttachPDFConversion.Checked == true) {
                            log.Debug("checkBoxAttachPDFConversion.Checked == true");
                            log.Debug("get the pdf conversion of the file");

                            // Keeps the base name and forces a .pdf extension, so Report.docx
                            // becomes Report.pdf before filtering.
                            string att_no_ext = string.Format("{0}", ldDoc.FileName);
                            att_no_ext = Path.GetFileNameWithoutExtension(att_no_ext);
                            att_no_ext += ".pdf";
                            log.Debug("fNameWO: {}", att_no_ext);

                            filesNamesToDownload[k] = FilterFilenameWR(att_no_ext);
                            String localTempFilePath = GetTempFilePath(filesNamesToDownload[k]);

                            // create Stream to the local tmp file 
                            System.IO.FileStream pdfFile = new System.IO.FileStream(localTempFilePath, FileMode.Create, FileAccess.Write);

                            //2) get file; a failed conversion is left empty for the notice below
                            if (!GetPDFConversionFromLD(ldProxy, ldDoc.ID, pdfFile))
                                pdfFile.SetLength(0);
                            // A failed conversion was truncated to zero length above, and the
                            // attach loop reports such a file with a notice instead of attaching
                            // it. The stream must be closed before that loop opens, attaches and
                            // deletes the file.
                            pdfFile.Flush();
                            pdfFile.Close();
                        }
                        else if (attachmentsBrowser.checkBoxInserDownloadTicket.Checked == true) {

                            // create a download ticket & insert a hiperlink into the message body 
                            string downloadTicketLink = GetDownloadTicketLink(ldProxy, ldDoc.ID);

                            // The hyperlink is inserted into whichever inspector is currently
                            // active.
                            Inspector currentInspector = currentItem.Application.Inspectors.Application.ActiveInspector();

                            // Only the Word editor has a Selection to insert into. Otherwise the
                            // ticket is still created on the server, but nothing is inserted and
                            // only an info line is logged.
                            if (currentInspector.IsWordMail() && (currentInspector.EditorType == OlEditorType.olEditorWord)) {
                                
                                Microsoft.Office.Interop.Word.Document wordDocument = currentInspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                                
                                log.Debug(currentItem.Application);
                                try{

                                    log.Debug("wordDoc.Application.Version: {}", wordDocument.Application.Version);
                                    
                                    // add a hyperlink to the current selection
                                    Microsoft.Office.Interop.Word.Range range = wordDocument.Application.Selection.Range;
                                    object displayText = ldDoc.FileName;
                                    object address = downloadTicketLink;
                                    // Missing.Value fills the optional COM parameters, which Word
                                    // interop takes by ref.
                                    object nullobj = System.Reflection.Missing.Value;
                                    wordDocument.Application.Selection.Hyperlinks.Add(range, ref address, ref nullobj , ref nullobj, ref displayText, ref nullobj);
                                    
                                    //insert a space after the inserted hyperlink
                                    range.InsertAfter(" ");
                                }
                                catch(Exception ex) {
                                    log.Error(ex);
                                    // Rethrown after logging, so the outer catch of AttachFromLD
                                    // logs it again and passes it on to the caller.
                                    throw;
                                }

                            } else {
                                log.Info("Inspector IS NOT WordMail");
                            }


                        }
                        else {
                            // Original files keep their stored name after filtering.
                            // GetTempFilePath later rebuilds that name into the same temp path.
                            filesNamesToDownload[k] = string.Format("{0}", ldDoc.FileName);
                            filesNamesToDownload[k] = FilterFilenameWR(filesNamesToDownload[k]);
                            String localTempFilePath = GetTempFilePath(filesNamesToDownload[k]);

                            // create Stream to the local tmp file 
                            System.IO.FileStream ldFile = new System.IO.FileStream(localTempFilePath, FileMode.Create, FileAccess.Write);

                            //2) get file; a failed download is not attached
                            bool fileRetrieved = GetFileFromLD(ldProxy, ldDoc.ID, ldFile);
                            ldFile.Flush();
                            ldFile.Close();
                            // The partly written file is deleted before the warning, so the attach
                            // loop finds no file and skips this entry without a message.
                            if (!fileRetrieved) {
                                File.Delete(localTempFilePath);
                                MessageBox.Show(String.Format(resources.GetString("unableToRetrieveFile"), filesNamesToDownload[k]), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }

                    // In ticket mode the names array is left full of nulls. Emptying it skips the
                    // attach loop, which would otherwise pass null to GetTempFilePath.
                    if (attachmentsBrowser.checkBoxInserDownloadTicket.Checked == true) {
                        filesNamesToDownload = new String[0];
                    }

                    // Each temp path is rebuilt from the stored name, so a name has to map to the
                    // same path as it did in the download loop.
                    for (int k = 0; k < filesNamesToDownload.Length; k++) {
                        String localFile = GetTempFilePath(filesNamesToDownload[k]);

                        System.IO.FileInfo fileInfoImportedFile = new System.IO.FileInfo(localFile);

                        //3) adding attachments to the email
                        if (fileInfoImportedFile.Exists && fileInfoImportedFile.Length == 0) {
                            String notice = String.Format(resources.GetString("unableToRetrivePDFconversion"), fileInfoImportedFile.Name);
                            MessageBox.Show(notice, resources.GetString("notice"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else if (fileInfoImportedFile.Exists) {
                            log.Debug("add attachment: {}", fileInfoImportedFile.FullName);
                            log.Debug("add attachment: {}", localFile);
                            // Each file is added as its own attachment, and the message is
                            // displayed again after each one.
                            currentItem.Attachments.Add(localFile, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            currentItem.Display(System.Reflection.Missing.Value);
                        }

                        //4) delete temp files
                        try {
                            // The temp file is removed whether it was attached or only reported. A
                            // failed delete is just logged.
                            if (fileInfoImportedFile.Exists)
                                fileInfoImportedFile.Delete();
                        }
                        catch (Exception ex) {
                            log.Warn(ex, "delete exception");
                        }
                    }
                }
            }
            catch (Exception e) {
                log.Error(e, "Error in AttachFromLD");
                throw e;
            }

        }

        private String GetDownloadTicketLink(LDOfficeCore.logic.LDProxy2 ldProxy, long docID) {
            return ldProxy.getDownloadTicketLink(docID);
        }

        /// <summary>
        /// Same contract as GetFileFromLD: any exception gives false and leaves the stream to the
        /// caller, which truncates it to mark the failure.
        /// </summary>
        private bool GetPDFConversionFromLD(LDOfficeCore.logic.LDProxy2 ldProxy, long docID, System.IO.FileStream fileStream) {
            try {
                ldProxy.getPDFConversion(docID, fileStream);
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Imports the attachments of every mail in the selection without uploading the mails
        /// themselves, and returns the number of attachments uploaded. Passing -1 as the mail
        /// document ID means no link is created. Any exception shows its message and returns the
        /// count reached so far.
        /// </summary>
        public int ImportAttachments(Selection selection, BelleLia.config.OutlookConfigXML configXML, long targetFolderID, bool suppressResultMB) {
            int emailNumber = 0;
            int attachmentNum = 0;
            try {
                if (configXML.IsEmptyConfiguration()) {
                    throw new Exception(resources.GetString("error_configuration_empty"));
                }
                LDAccount account = configXML.getAccount();
                initServices(account);
                String SID = LDOfficeCore.logic.SessionManager.GetInstance(account).GetSID();

                if (!CheckFeatureEnabled(account))
                    return 0;

                // Attachments default to the language en unless the configuration names one.
                String attLanguage = "en";
                if (!string.IsNullOrEmpty(configXML.Language))
                    attLanguage = configXML.Language;

                // This sets the shared field read by ImportSingleMailAttachments.
                attachmentSelectionEnabled = configXML.AttachmentSelectionEnabled;
                // Selection is indexed from 1, and only MailItem entries count as mails. The box
                // reports mails seen and attachments uploaded, so 2 mails with 3 picked files
                // gives 2 and 3.
                for (int i = 1; i <= selection.Count; i++) {
                    Object selectionItem = selection[i];
                    if (selectionItem is MailItem) {
                        emailNumber++;
                        MailItem singleEmailItem = (MailItem)selectionItem;
                        attachmentNum += ImportSingleMailAttachments(SID, singleEmailItem, targetFolderID, attLanguage, -1);
                    }
                }
                if (!suppressResultMB) {
                    String notice = String.Format(resources.GetString("AttachmentsSavingCompleteMessage"), emailNumber, attachmentNum);
                    String header = resources.GetString("AttachmentsSavingCompleteHeader");
                    MessageBox.Show(notice, header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return attachmentNum;
        }
       
        /// <summary>
        /// Uploads a mail's attachments into targetFolderID and returns how many were uploaded. The
        /// attachmentSelectionEnabled field decides which ones, so callers set it first. When
        /// emailDocumentID is positive, each new document is linked to that mail document with the
        /// link type attachment; -1 or 0 creates no link. Exceptions from saving or uploading go to
        /// the caller.
        /// </summary>
        public int ImportSingleMailAttachments(String SID, _MailItem mailItem, long targetFolderID, string attLanguage, long emailDocumentID) {
            int attachmentNum = 0;
            if (mailItem.Attachments.Count > 0) {
                Dictionary<string, string> selectedAttachments = new Dictionary<string, string>();
                log.Debug("attachmentSelectionEnabled: {}", attachmentSelectionEnabled);
                // The picker lists every attachment, ATT0-prefixed ones included.
                if (attachmentSelectionEnabled) {
                    List<string> attachmentNames = new List<string>();
                    for (int j = 1; j <= mailItem.Attachments.Count; j++) {
                        Attachment attachment = mailItem.Attachments[j];
                        attachmentNames.Add(attachment.FileName);
                    }

                    AttachmentSelectorForm attachmentSelectorDlg = new AttachmentSelectorForm();
                    attachmentSelectorDlg.addItemsToSelection(attachmentNames);
                    System.Windows.Forms.DialogResult selectionResult = attachmentSelectorDlg.ShowDialog();

                    // Cancelling leaves the dictionary empty, so the loop below skips every
                    // attachment and 0 is returned.
                    if (selectionResult == System.Windows.Forms.DialogResult.OK) {
                        selectedAttachments = attachmentSelectorDlg.getSelectedAttachments();
                    }
                }

                for (int j = 1; j <= mailItem.Attachments.Count; j++) {
                    Attachment attachment = mailItem.Attachments[j];
                    // Without the picker, ATT0-prefixed files are skipped, the same rule
                    // emailHasAttachments uses.
                    if (!attachmentSelectionEnabled && attachment.FileName.StartsWith("ATT0")) { //is embedded
                        continue;
                    }
                    // With the picker, only files whose original name is a key in the selection
                    // are imported. Two attachments that share a name both pass.
                    if (attachmentSelectionEnabled && !selectedAttachments.ContainsKey(attachment.FileName))
                        continue;

                    attachmentNum++;
                    //save attachment on tmp folder
                    WSDocument _attDoc = new WSDocument();
                    _attDoc.folderId = targetFolderID;
                    _attDoc.folderIdSpecified = true;
                    _attDoc.published = 1;
                    // The temp name is filtered, so the uploaded name can differ from
                    // attachment.FileName; a colon, for instance, is removed.
                    String pathString = GetTempFilePath(FilterFilenameWR(attachment.FileName));
                    attachment.SaveAsFile(pathString);
                    FileInfo fileInfo = new FileInfo(pathString);
                    // The whole file is loaded into memory because documentService.create takes
                    // the content as a byte array.
                    byte[] buffer = System.IO.File.ReadAllBytes(fileInfo.FullName);
                    _attDoc.fileName = fileInfo.Name;
                    _attDoc.language = attLanguage;

                    if (attachmentSelectionEnabled) {
                        String adjustedAttachmentName = "";
                        // The dictionary value is the name chosen in the picker. It replaces the
                        // temp file's name only when the two differ.
                        if (selectedAttachments.TryGetValue(attachment.FileName, out adjustedAttachmentName)) {
                            if (!adjustedAttachmentName.Equals(fileInfo.Name))
                                _attDoc.fileName = adjustedAttachmentName;
                        }
                    }

                    // The link call reads _attDoc.id after create has returned the stored document
                    // through ref.
                    documentService.create(SID, ref _attDoc, buffer);
                    if(emailDocumentID > 0)
                        documentService.link(SID, emailDocumentID, _attDoc.id, "attachment");  

                    //delete temp file
                    try {
                        // Cleanup failures are ignored, so a locked file can stay in the temp
                        // folder.
                        fileInfo.Delete();
                    }
                    catch {
                    }
                }
            }
            return attachmentNum;
        }

        /// <summary>
        /// Computes the folder path once and caches it. Existence is still checked on every call,
        /// and the folder is recreated if it was deleted in the meantime.
        /// </summary>
        public string GetTempDirPath() {
            if (tempDirPath == null) {
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BelleLia");
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
                tempDirPath = di.FullName;
            }

            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(tempDirPath);
            if (!dir.Exists) {
                dir.Create();
            }
            return tempDirPath;
        }

        /// <summary>
        /// Joins a file name to the temp folder and shortens the name when the full path exceeds
        /// 248 characters. Any name that would resolve to a different directory is rejected with
        /// ArgumentException.
        /// </summary>
        private string GetTempFilePath(string fileName) {
            string ret = System.IO.Path.Combine(GetTempDirPath(), fileName);

            if (ret.Length > 248) {//not >260 ;-)
                string filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string directoryPath = GetTempDirPath();
                System.IO.FileInfo fileinfo = new System.IO.FileInfo(fileName);
                string ext = fileinfo.Extension;

                // Example: a 30-character folder and a .msg extension leave 248 - 31 - 4 = 213
                // characters for the base name, so the path ends at exactly 248.
                int lenFilenameMax = 248 - (directoryPath.Length + 1) - ext.Length;

                fileName = filenameWithoutExtension.Substring(0, lenFilenameMax) + ext;
                ret = System.IO.Path.Combine(directoryPath, fileName);
            }

            // The . and .. segments are resolved before the comparison. A name like ..\x therefore
            // lands in the parent folder and is refused, and a name that includes a subfolder is
            // refused too.
            string fullPath = System.IO.Path.GetFullPath(ret);
            string tempDir = GetTempDirPath().TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            if (!string.Equals(System.IO.Path.GetDirectoryName(fullPath), tempDir, StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException("Invalid file name: " + fileName);
            }

            return ret;
        }

        /// <summary>
        /// Makes a string usable as a file name. It strips invalid characters, turns any colon into
        /// an underscore, removes surrogate characters, and caps the length at 200 while keeping
        /// the extension.
        /// </summary>
        private string FilterFilenameWR(string filename) {
            filename = removeInvalidChars.Replace(filename, "");
            filename = filename.Replace(":", "_");

            filename = filter4BytesChars(filename);
            
            // Example: a 250-character name ending in .pdf keeps its first 196 base characters
            // plus .pdf, 200 in all.
            if (filename.Length > 200) {
                string nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                string extension = Path.GetExtension(filename);
                if (extension != null) {

                    nameWithoutExtension = nameWithoutExtension.Substring(0, (200 - extension.Length));
                    filename = nameWithoutExtension + extension;
                }
                else {
                    //if we can't find any extension simply cut the string
                    filename = filename.Substring(0, 200);
                }
            }
            return filename;
        }

        /// <summary>
        /// Reads a whole file into a buffer sized from the file's length. It loops because a single
        /// Read may return fewer bytes than asked for, and the stream is closed even when reading
        /// fails.
        /// </summary>
        private static byte[] ReadFile(string filePath) {
            byte[] buffer;
            System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try {
                int length = (int)fileStream.Length;  // get file length
                buffer = new byte[length];            // create buffer
                int count;                            // actual number of bytes read
                int sum = 0;                          // total number of bytes read

                // read until Read method returns 0 (end of the stream has been reached)
                while ((count = fileStream.Read(buffer, sum, length - sum)) > 0)
                    sum += count;  // sum is a buffer offset for next reading
            }
            finally {
                fileStream.Close();
            }
            return buffer;
        }

        /// <summary>
        /// Runs the mail import and the attachment import as two separate passes, each with its own
        /// result box suppressed, then shows one combined count. The mails come from all explorers
        /// while the attachments come from the given selection, and the attachments are not linked
        /// to the mail documents.
        /// </summary>
        internal void ImportBoth_OLD(Explorers explorers, Selection selection, BelleLia.config.OutlookConfigXML configXML, long targetFolder, string docTitle) {
            int email_number = ImportEmails(explorers, configXML, targetFolder, /*suppress_message_box=*/true, docTitle);
            int attachment_number = ImportAttachments(selection, configXML, targetFolder, /*suppress_message_box=*/true);
            System.Windows.Forms.MessageBox.Show(String.Format(resources.GetString("items_successfully_imported"), email_number, attachment_number));
        }

        /// <summary>
        /// Uploads each selected mail and then its attachments, linking every attachment document
        /// to the mail document just created, and ends with one combined summary.
        /// </summary>
        internal void ImportBoth(Explorers explorers, Selection selection, BelleLia.config.OutlookConfigXML configXML, long targetFolder, string docTitle) {
            int emailNumber = 0;
            int attachmentNum = 0;
            String SID = "";

            try {
                if (configXML.IsEmptyConfiguration())
                    throw new Exception(resources.GetString("error_configuration_empty"));

                LDAccount account = configXML.getAccount();
                initServices(account);
                SID = LDOfficeCore.logic.SessionManager.GetInstance(account).GetSID();

                if (!CheckFeatureEnabled(account))
                    return;

                // Set once for the whole loop, so every mail uses the same attachment-selection
                // mode.
                attachmentSelectionEnabled = configXML.AttachmentSelectionEnabled;
                for (int i = 1; i <= selection.Count; i++) {
                    Object selected = selection[i];
                    if (selected is _MailItem) {
                        _MailItem myMailItem = (_MailItem)selected;
                        try {
                            long importedDocumentID = -1;
                            ImportEmail(myMailItem, configXML, targetFolder, SID, docTitle, true, out importedDocumentID);
                            // Counted only after ImportEmail returns, so a mail that fails never
                            // adds to the total.
                            emailNumber++;

                            String attLanguage = "en";
                            if (!string.IsNullOrEmpty(configXML.Language))
                                attLanguage = configXML.Language;
                            // The importedDocumentID from ImportEmail is the link target: if the
                            // mail became document 120, each new attachment is linked to 120.
                            attachmentNum += ImportSingleMailAttachments(SID, myMailItem, targetFolder, attLanguage, importedDocumentID);
                        }
                        catch (System.Runtime.InteropServices.COMException) {
                            System.Windows.Forms.MessageBox.Show(resources.GetString("CannotSaveEmailLocallyMessage"), resources.GetString("CannotSaveEmailLocallyHeader"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // A COM failure ends the run without the summary. Mails and
                            // attachments already uploaded stay on the server.
                            return;
                        }
                    }
                }
                System.Windows.Forms.MessageBox.Show(String.Format(resources.GetString("items_successfully_imported"), emailNumber, attachmentNum));
            }
            catch (Exception e) {
                log.Error(e, "Exception in ImportBoth");
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
        }

        /// <summary>
        /// Uploads one mail as a .msg document and hands the new ID back through createdDocumentID.
        /// The caller must already have called initServices and supplied a session ID. Exceptions
        /// from saving or uploading propagate; metadata errors do not.
        /// </summary>
        internal void ImportEmail(_MailItem mailItem, BelleLia.config.OutlookConfigXML configXML, long targetFolderID, String SID, string docTitle, bool writeSaveFlag, out long createdDocumentID) {
            //Create document--------------------
            WSDocument _doc = new WSDocument();
            _doc.published = 1;
            // Zero means no target, so a fixed folder ID is used instead.
            if (targetFolderID != 0) {
                _doc.folderId = targetFolderID;
                _doc.folderIdSpecified = true;
            }
            else { //or default folder
                _doc.folderId = 4;
                _doc.folderIdSpecified = true;
            }

            _doc.language = "en";
            if (!string.IsNullOrEmpty(configXML.Language))
                _doc.language = configXML.Language;

            //Metadata from mail item
            setStandardMetadata(mailItem, ref _doc, configXML);
            setExtendedMetadata(mailItem, ref _doc, configXML.TemplateID);

            // subResource is the temp file name, and it decides the uploaded name only when
            // _doc.fileName stays empty. Example: with title composition off, no docTitle and the
            // subject Q3 plan, fileName stays null, the temp file is Q3 plan.msg, and that becomes
            // the document name.
            string subResource = null;
            if (configXML.TitleCompEnabled) {
                subResource = FilterFilenameWR(_doc.fileName) + ".msg";
            }
            else {
                if (string.IsNullOrEmpty(docTitle)) {
                    subResource = FilterFilenameWR(mailItem.Subject) + ".msg";
                }
                else {
                    subResource = FilterFilenameWR(docTitle) + ".msg";
                    // An explicit docTitle takes priority over the subject and also becomes the
                    // document name, already ending in .msg.
                    _doc.fileName = subResource;
                }
            }

            //if title compositor is disabled and the subject is empty
            if (!configXML.TitleCompEnabled && string.IsNullOrEmpty(mailItem.Subject) && string.IsNullOrEmpty(docTitle)) {
                String inputResult = null;
                
                String messageTitle = resources.GetString("emailWithoutSubject");
                String messageDescription = resources.GetString("newDocumentName");
                LDOfficeCore.form.InputForm userInputForm = new LDOfficeCore.form.InputForm(messageTitle, messageDescription);
                // OK keeps the typed name after illegal characters are stripped. FilterFilenameWR
                // then runs on it again like on any other name.
                if (userInputForm.ShowDialog(out inputResult) == System.Windows.Forms.DialogResult.OK) {
                    inputResult = FileUtil.StripIllegalChars(inputResult);
                }
                else {
                    // Cancelling falls back to the sent or creation time in the current culture's
                    // format. FilterFilenameWR then removes characters such as slashes and colons
                    // from it.
                    inputResult = null;
                    if (mailItem.Sent) {
                        inputResult = mailItem.SentOn.ToString();
                    }
                    else {
                        inputResult = mailItem.CreationTime.ToString();
                    }
                }

                subResource = FilterFilenameWR(inputResult) + ".msg";
            }


            try {
                // Marks the mail in Outlook with follow-up flag text that names the target and the
                // current time. If saving the flag fails, that is only logged and the upload goes
                // on.
                if (writeSaveFlag) {
                    mailItem.FlagRequest = string.Format("Submitted to {0} on {1}", "SolviVo", DateTime.Now);
                    mailItem.Save();
                }
            }
            catch (Exception e) {
                log.Info(e, "Error saving flag");
            }

            String pathString = GetTempFilePath(subResource);

            //save file on tmp folder
            try {
                // The mail is saved in Unicode MSG format. If saving fails, the exception is
                // rethrown and no document is created.
                mailItem.SaveAs(pathString, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode);
            }
            catch (Exception e) {
                log.Debug("subResource: {}", subResource);
                log.Debug("pathString: {}", pathString);
                log.Debug(e, "Error Saving to tmp folder");
                throw e;
            }

            System.IO.FileInfo fileInfo = new System.IO.FileInfo(pathString);
            byte[] buffer = System.IO.File.ReadAllBytes(fileInfo.FullName);

            // Falls back to the temp file's name, which already ends in .msg. Otherwise .msg is
            // appended once, so a composed title Ann - Report becomes Ann - Report.msg.
            if (String.IsNullOrEmpty(_doc.fileName)) {
                _doc.fileName = fileInfo.Name;
            }
            else if(!_doc.fileName.EndsWith(".msg")){
                _doc.fileName += ".msg";
            }
            // Colons are replaced here as well because a composed title never goes through
            // FilterFilenameWR.
            if(!String.IsNullOrEmpty(_doc.fileName))
                _doc.fileName = _doc.fileName.Replace(":", "_");

            // The ref argument brings back the stored document, whose id is handed to the caller
            // below.
            documentService.create(SID, ref _doc, buffer);
            log.Debug("Document created");
            log.Debug("_doc.id: {}", _doc.id);
            log.Debug("_doc.fileName: {}", _doc.fileName);
            createdDocumentID = _doc.id;

            //delete temp file
            try {
                // The temp copy is removed after the upload, and a failed delete is ignored.
                fileInfo.Delete();
            }
            catch {
            }

        }

        /// <summary>
        /// Imports one mail with its own configuration, session and feature checks, and returns the
        /// new document ID. Errors are reported, and they and a disabled feature both turn into a
        /// return value of -1.
        /// </summary>
        public long ImportSingleEmail(_MailItem mailItem, BelleLia.config.OutlookConfigXML configXML, long targetFolderID, string docTitle, bool writeSaveFlag, bool suppressMsgBox) {
            try {
                if (configXML.IsEmptyConfiguration()) {
                    throw new Exception(resources.GetString("error_configuration_empty"));
                }

                LDAccount account = configXML.getAccount();
                initServices(account);
                String SID = LDOfficeCore.logic.SessionManager.GetInstance(account).GetSID();
                if (!CheckFeatureEnabled(account))
                    return - 1L;

                long importedDocumentID = -1L;
                ImportEmail(mailItem, configXML, targetFolderID, SID, docTitle, writeSaveFlag, out importedDocumentID);

                if (!suppressMsgBox) {
                    System.Windows.Forms.MessageBox.Show(String.Format(resources.GetString("email_successful_imported"), 1));
                }

                return importedDocumentID;
            }
            catch (System.Runtime.InteropServices.COMException comEx) {
                log.Debug("comEx.ErrorCode: {}", comEx.ErrorCode);
                // This is the HRESULT the code logs as E_ABORT. It is treated as a user cancel and
                // shows no message box.
                if (comEx.ErrorCode == -2147467260) {
                    log.Info("Exception from E_ABORT (user cancelled operation)");
                }
                else {
                    log.Error(comEx, "Exception in ImportSingleEmail");
                    System.Windows.Forms.MessageBox.Show(comEx.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return -1L;
            }
            catch (Exception e) {
                log.Error(e, "Exception in ImportSingleEmail");
                System.Windows.Forms.MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return -1L;
            }

        }

        /// <summary>
        /// Single-mail variant of the selection overload. It runs the same checks, makes one call
        /// to ImportSingleMailAttachments without a link, and shows a summary that counts one mail.
        /// </summary>
        internal void ImportAttachments(_MailItem mailItem, BelleLia.config.OutlookConfigXML configXML, long targetFolder, bool suppressResultMB) {
            int emailNumber = 0;
            int attachmentNum = 0;
            try {
                if (configXML.IsEmptyConfiguration()) {
                    throw new Exception(resources.GetString("error_configuration_empty"));
                }
                LDAccount account = configXML.getAccount();
                initServices(account);
                String SID = LDOfficeCore.logic.SessionManager.GetInstance(account).GetSID();
                if (!CheckFeatureEnabled(account))
                    return;

                String attLanguage = "en";
                if(!string.IsNullOrEmpty(configXML.Language)) {
                    attLanguage = configXML.Language;
                }

                attachmentSelectionEnabled = configXML.AttachmentSelectionEnabled;
                attachmentNum = ImportSingleMailAttachments(SID, mailItem, targetFolder, attLanguage, -1);
                // The mail is counted only after its attachments were processed without an
                // exception.
                emailNumber++;
                if (!suppressResultMB) {
                    String notice = String.Format(resources.GetString("AttachmentsSavingCompleteMessage"), emailNumber, attachmentNum);
                    String header = resources.GetString("AttachmentsSavingCompleteHeader");
                    MessageBox.Show(notice, header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Imports an outgoing mail into the folder chosen in the add-in form, then, if the form
        /// asks for it, its attachments linked to the new mail document. The save flag is not
        /// written. Errors are logged and rethrown to the caller.
        /// </summary>
        internal void ImportOutgoingEmail(_MailItem mailItem, ADXOlForm2 olForm) {
            // The folder comes from a static field on the form class, while the attachment check
            // box comes from the olForm instance.
            long targetFolderID = ADXOlForm2.targetFolder.ID;
            log.Debug("Saving into FolderID: {}", targetFolderID);

            try {
                long importedDocumentID = ImportSingleEmail(mailItem, BelleLia.config.OutlookConfigXML.Instance, targetFolderID, null, false, /*suppress_message_box=*/true);//no doc_title

                int attachmentNumber = 0;
                // ImportSingleEmail returns -1 for every failure, so attachments are processed
                // only after the mail has been uploaded.
                if (olForm.checkBoxSaveMailAttachmentsFolder.Checked && importedDocumentID > -1L) {
                    BelleLia.config.OutlookConfigXML _configXML = BelleLia.config.OutlookConfigXML.Instance;
                    LDAccount _account = _configXML.getAccount();
                    // initServices runs again here and replaces the client that ImportSingleEmail
                    // created. The SID is fetched again from the same per-account SessionManager.
                    initServices(_account);
                    String _SID = LDOfficeCore.logic.SessionManager.GetInstance(_account).GetSID();

                    String attLanguage = "en";
                    if (!string.IsNullOrEmpty(_configXML.Language))
                        attLanguage = _configXML.Language;

                    attachmentSelectionEnabled = _configXML.AttachmentSelectionEnabled;
                    attachmentNumber = ImportSingleMailAttachments(_SID, mailItem, targetFolderID, attLanguage, importedDocumentID);
                }

                // The summary appears only when the mail was stored; ImportSingleEmail has already
                // reported any failure.
                if (importedDocumentID > -1L)
                    System.Windows.Forms.MessageBox.Show(String.Format(resources.GetString("items_successfully_imported"), 1 /*emailNumber*/, attachmentNumber));
            }
            catch (Exception e) {
                log.Error(e, "Exception during ItemSend");
                throw e;
            }
        }
    }
}
