using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObjectExplorers = Microsoft.Office.Interop.Outlook.Explorers;


namespace BelleLia
{
    public class OutlookUtil
    {
        /// <summary>
        /// Releases a COM object; objects that are not COM wrappers are left alone.
        /// </summary>
        public static void ReleaseComObject(object o)
        {
            if (o != null && System.Runtime.InteropServices.Marshal.IsComObject(o)) System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
        }

        /// <summary>
        /// Creates a folder
        /// </summary>
        /// <param name="folderName">Name of the folder to create</param>
        /// <param name="ParentFolder">Parent folder under which the folder should be created</param>
        /// <param name="Type">The type of the folder</param>
        /// <returns></returns>
        public static MAPIFolder CreateFolder(string folderName, MAPIFolder ParentFolder, OlDefaultFolders Type)
        {
            MAPIFolder cFolder = null;

            if (null != ParentFolder)
            {
                Folders oFolders = ParentFolder.Folders;
                if (null != oFolders)
                {
                    try
                    {
                        cFolder = FindFolder(oFolders, folderName);
                        // Adds a new folder only when no folder with that name exists, so repeated
                        // calls return the existing one instead of duplicating it.
                        if (null == cFolder) cFolder = oFolders.Add(folderName, Type);
                    }
                    finally
                    {
                        // Releases the Folders collection even if Add throws; the returned folder
                        // itself is the caller's to release.
                        ReleaseComObject(oFolders);
                    }
                }
            }

            return cFolder;
        }

        /// <summary>
        /// Search for child Folder within folder.
        /// </summary>
        /// <param name="folders">Folder to search.</param>
        /// <param name="folderName">Child folder name.</param>
        /// <returns>Instance of Folder object if exists; null otherwise.</returns>
        public static MAPIFolder FindFolder(Folders folders, string folderName)
        {
            if (null != folders)
            {
                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= folders.Count; i++)
                {
                    MAPIFolder cFolder = folders[i];
                    // Case-insensitive match; the first folder found in collection order wins, and
                    // the caller then owns the returned COM object.
                    if (0 == String.Compare(cFolder.Name, folderName, true)) return cFolder;

                    // Non-matching folders are released at once so each iteration does not leave a
                    // COM reference behind.
                    ReleaseComObject(cFolder);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the root folder
        /// </summary>
        /// <param name="application">The application handle</param>
        /// <returns>The root folder instance</returns>
        public static MAPIFolder GetRootFolder(_Application application)
        {
            MAPIFolder cInbox = GetDefaultFolder(application, OlDefaultFolders.olFolderInbox);
            if (null != cInbox)
            {
                try
                {
                    object oParent = cInbox.Parent;
                    if (null != oParent)
                    {
                        // The Inbox's parent is taken as the root of its store; returns null if
                        // the parent is not a MAPIFolder.
                        return oParent as MAPIFolder;
                    }
                }
                finally
                {
                    // Runs after the parent is read, so the Inbox reference is released while the
                    // parent stays alive for the caller.
                    ReleaseComObject(cInbox);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the default folder
        /// </summary>
        /// <param name="application">The application handle</param>
        /// <param name="type">The type of the folder</param>
        /// <returns>The requested folder</returns>
        public static MAPIFolder GetDefaultFolder(_Application application, OlDefaultFolders type)
        {
            NameSpace ns = application.GetNamespace("MAPI");

            if (null != ns)
            {
                try
                {
                    return ns.GetDefaultFolder(type);
                }
                finally
                {
                    // The namespace is released after GetDefaultFolder returns; the folder it
                    // returned remains valid for the caller.
                    ReleaseComObject(ns);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a new item to a folder
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <param name="type">The type of item</param>
        /// <returns>The new item instance</returns>
        public static object AddItemToFolder(MAPIFolder folder, OlItemType type)
        {
            Items oItems = null;
            object oItem = null;

            if (null != folder)
            {
                oItems = folder.Items;
                if (null != oItems)
                {
                    try
                    {
                        oItem = oItems.Add(type);
                    }
                    finally
                    {
                        // Releases only the Items collection; the new item is returned unsaved and
                        // the caller owns it.
                        ReleaseComObject(oItems);
                    }
                }
            }

            return oItem;
        }

        public static _MailItem AddMailItem(MAPIFolder folder)
        {
            _MailItem mailItem = AddItemToFolder(folder, OlItemType.olMailItem) as _MailItem;
            // The new item is moved into the same folder, and the moved item replaces the
            // reference that was created, which is released.
            if (null != mailItem)
            {
                _MailItem createdItem = mailItem;
                mailItem = mailItem.Move(folder) as _MailItem;
                ReleaseComObject(createdItem);
            }

            return mailItem;
        }
    }
}
