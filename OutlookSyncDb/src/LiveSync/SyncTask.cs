using System.Runtime.Serialization;
using Microsoft.Office.Interop.Outlook;
using Npgsql;
using OutlookSyncDb.Common;

namespace OutlookSyncDb.LiveSync
{
    /// <summary>
    /// One Outlook folder to sync: the folder named Folder in the mailbox named Mailbox.
    /// </summary>
    [DataContract]
    public class SyncTask
    {
        private const string createTableSql =
            "CREATE TABLE IF NOT EXISTS outlook_items (entry_id text PRIMARY KEY, subject text, body text, last_modification_time timestamp)";

        private const string upsertSql =
            "INSERT INTO outlook_items (entry_id, subject, body, last_modification_time) VALUES (@entryId, @subject, @body, @lastModificationTime) " +
            "ON CONFLICT (entry_id) DO UPDATE SET subject = excluded.subject, body = excluded.body, last_modification_time = excluded.last_modification_time";

        [DataMember]
        public string Mailbox { get; set; }

        [DataMember]
        public string Folder { get; set; }

        /// <summary>
        /// One pass: writes every item of every task's folder into outlook_items, new items
        /// inserted and known ones updated, and returns how many items it wrote. The first task
        /// that fails ends the pass with its exception.
        /// </summary>
        public static int RunAll()
        {
            NameSpace mapi = new Application().GetNamespace("MAPI");
            int count = 0;
            using (var connection = new NpgsqlConnection(AppSettings.Default.ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(createTableSql, connection))
                {
                    command.ExecuteNonQuery();
                }

                foreach (SyncTask task in AppSettings.Default.SyncTasks)
                {
                    foreach (MailItem item in mapi.Folders[task.Mailbox].Folders[task.Folder].Items)
                    {
                        using (var command = new NpgsqlCommand(upsertSql, connection))
                        {
                            command.Parameters.AddWithValue("entryId", item.EntryID);
                            command.Parameters.AddWithValue("subject", item.Subject);
                            command.Parameters.AddWithValue("body", item.Body);
                            command.Parameters.AddWithValue("lastModificationTime", item.LastModificationTime);
                            count += command.ExecuteNonQuery();
                        }
                    }
                }
            }
            return count;
        }
    }
}
