// Stand-in for the Outlook object model, as Outlook cannot run here. It holds only the members that
// the sync and its tests call. Every Application sees the same folders, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private static readonly NameSpace mapi = new NameSpace();

        /// <summary>
        /// Only "MAPI" is known, as in Outlook.
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return mapi;
        }
    }

    public class NameSpace
    {
        public Folders Folders { get; } = new Folders();
    }

    public class Folders
    {
        private readonly Dictionary<string, MAPIFolder> folders = new Dictionary<string, MAPIFolder>();

        public MAPIFolder this[object name]
        {
            get
            {
                MAPIFolder folder;
                if (!folders.TryGetValue((string)name, out folder))
                {
                    throw new ArgumentException("Der Ordner \"" + name + "\" wurde nicht gefunden.");
                }
                return folder;
            }
        }

        public MAPIFolder Add(string name)
        {
            return folders[name] = new MAPIFolder();
        }
    }

    public class MAPIFolder
    {
        public Folders Folders { get; } = new Folders();

        public Items Items { get; } = new Items();
    }

    public class Items : IEnumerable
    {
        private readonly List<MailItem> items = new List<MailItem>();

        /// <summary>
        /// The new item is in the folder once it is saved.
        /// </summary>
        public MailItem Add()
        {
            return new MailItem(items);
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToArray().GetEnumerator();
        }
    }

    public class MailItem
    {
        private readonly List<MailItem> folderItems;

        internal MailItem(List<MailItem> folderItems)
        {
            this.folderItems = folderItems;
        }

        public string EntryID { get; private set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public DateTime LastModificationTime { get; private set; }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N");
                folderItems.Add(this);
            }
            LastModificationTime = DateTime.Now;
        }
    }
}
