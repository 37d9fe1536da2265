/*
 * Imports each mail item added to the watched folder through the add-in's single-email import,
 * logging every attempt and recording its outcome in a shared message list. ItemAdd is the only
 * handler: it checks the item type, calls SolvivoAddin, then updates the counters. The counters
 * and message list are static, so every instance of this class adds to the same totals.
 */
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using ObjectExplorers = Microsoft.Office.Interop.Outlook.Explorers;

namespace BelleLia
{
    /// <summary>
    /// This class handles the items events of the watched Outlook folder.
    /// </summary>
    public class OutlookItemsEventsWF : ADXOutlookItemsEvents
    {

        #region Constructor
        public OutlookItemsEventsWF(ADXAddinModule module) : base(module) { }
        #endregion


        #region Constants

        /// <summary>
        /// Holds the class logger
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the SolvivoAddin
        /// </summary>
        public SolviVoAddIn SolvivoAddin { get; set; }

        private static int counterImported = 0;

        /// <summary>
        /// Gets the count of the imported messages
        /// </summary>
        public static int CountImported
        {
            get { return counterImported; }
        }

        private static int counterProcessed = 0;

        /// <summary>
        /// Gets the count of the processed messages
        /// </summary>
        public static int CountProcessed
        {
            get { return counterProcessed; }
        }

        private static List<String> messages = new List<string>();

        public static List<String> Messages
        {
            get { return messages; }
        }
        #endregion

        /// <summary>
        /// Non-mail items skip the import but are still counted, so a meeting request adds one to
        /// CountProcessed and nothing to CountImported.
        /// </summary>
        public override void ItemAdd(object item, object sourceFolder)
        {
            if (item != null && item is MailItem)
            {
                MailItem mi = (MailItem)item;

                log.Debug("Importing msg: {}", mi.Subject);
                messages.Add(string.Format("Importing msg: {0}", mi.Subject));
           
                // If SolvivoAddin was never set, the call throws a NullReferenceException, which
                // the catch below records as a failed import.
                try
                {
                    // Import the Email
                    SolvivoAddin.ImportSingleEmail(
                        mi,
                        config.OutlookConfigXML.Instance,
                        config.OutlookConfigXML.Instance.WFolderID,
                        null, // tags
                        true, //archive
                        true // feedback
                    );

                    log.Debug("Imported msg: {}", mi.Subject);
                    messages.Add(string.Format("Message imported: {0}", DateTime.Now));
                    // Reached only when the import returns without throwing.
                    counterImported++;
                }
                catch (System.Exception e)
                {
                    log.Warn(e, "Error importing msg");
                    messages.Add(string.Format("Import Failed: {0}", DateTime.Now));
                }
            }
            // Runs for skipped and failed items as well, so CountProcessed minus CountImported
            // equals skipped plus failed items.
            counterProcessed++;
        }
    }
}
