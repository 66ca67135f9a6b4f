/*
 * Runs the live sync end to end against the in-memory Outlook folders and the database named by
 * the shipped connection string. Each test makes its own mailbox, makes it the only sync task, and
 * reads outlook_items back through storedBody. The runner's passes run on a timer thread, so
 * results are polled with WaitFor. The web server is called over HTTP. All tests change the one
 * cached AppSettings.Default in place, so each sets the tasks it needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Office.Interop.Outlook;
using Npgsql;
using OutlookSyncDb.Common;
using OutlookSyncDb.LiveSync;
using Xunit;

namespace OutlookSyncDb.Tests
{
    [Collection("Settings")]
    public class LiveSyncTests
    {
        /// <summary>
        /// Port 8085 is the RemoteStartPort of the shipped settings, which
        /// AppSettingsReadsTheShippedFile checks.
        /// </summary>
        private const string address = "http://localhost:8085/";

        /// <summary>
        /// A new folder in Outlook with the given items, made the only sync task.
        /// </summary>
        private static List<MailItem> syncFolderWith(params string[] subjects)
        {
            // A new Guid as mailbox name keeps items of earlier tests out of this folder.
            var task = new SyncTask { Mailbox = Guid.NewGuid().ToString(), Folder = "Posteingang" };
            MAPIFolder folder = new Application().GetNamespace("MAPI").Folders.Add(task.Mailbox).Folders.Add(task.Folder);
            // Replaces the task list of the shared settings object, so a pass syncs only this
            // folder.
            AppSettings.Default.SyncTasks = new List<SyncTask> { task };

            var items = new List<MailItem>();
            foreach (string subject in subjects)
            {
                MailItem item = folder.Items.Add();
                item.Subject = subject;
                item.Body = subject + " Text";
                // Save gives the item its EntryID and puts it in the folder. An unsaved item is
                // not enumerated and so never synced.
                item.Save();
                items.Add(item);
            }
            return items;
        }

        private static string storedBody(MailItem item)
        {
            using (var connection = new NpgsqlConnection(AppSettings.Default.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT body FROM outlook_items WHERE entry_id = @entryId", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("entryId", item.EntryID);
                // With no row, ExecuteScalar gives null, so WaitFor keeps polling instead of
                // failing on a cast.
                return command.ExecuteScalar() as string;
            }
        }

        [Fact]
        public void RunnerWritesTheItemsAndAChangedItemAfterTheNextPass()
        {
            List<MailItem> items = syncFolderWith("Angebot", "Rechnung");
            using (var runner = new SyncTaskRunner())
            {
                runner.Start();
                // Start's due time of 0 runs the first pass at once. WaitFor then polls up to 100
                // times, 100 ms apart.
                TestEnvironment.WaitFor(() => storedBody(items[0]) == "Angebot Text" && storedBody(items[1]) == "Rechnung Text");

                items[0].Body = "geändert";
                items[0].Save();
                // Pause and then Start restart the timer with due time 0. The next pass runs at
                // once, without waiting out the interval.
                runner.Pause();
                runner.Start();
                TestEnvironment.WaitFor(() => storedBody(items[0]) == "geändert");
                // Stop waits for any pass under way before the runner is disposed.
                runner.Stop();
            }
        }

        [Fact]
        public void FailingPassIsLoggedAndTheRunnerGoesOn()
        {
            DateTime since = DateTime.Now;
            // The mailbox exists in no folder, so every pass throws from the Folders indexer.
            AppSettings.Default.SyncTasks = new List<SyncTask> { new SyncTask { Mailbox = Guid.NewGuid().ToString(), Folder = "Posteingang" } };
            // With a 1 second interval a second failing pass comes well within the wait. The value
            // stays in the shared settings for the tests that follow.
            AppSettings.Default.ServiceSettings.LiveSyncInterval = 1;
            using (var runner = new SyncTaskRunner())
            {
                runner.Start();
                // Two failure entries show that the runner went on after the first failed pass.
                TestEnvironment.WaitFor(() => TestEnvironment.LogMessagesSince(since).FindAll(message => message.StartsWith("Fehler bei der Synchronisierung: ")).Count >= 2);
                runner.Stop();
            }
        }

        [Fact]
        public void WebServerSyncsOnRequestRefusesWhenShutDownAndListensAgain()
        {
            List<MailItem> items = syncFolderWith("Anfrage");
            var server = new WebServer();

            server.Listen();
            // "1" is the written count: one item, and the upsert reports one row.
            Assert.Equal("1", new WebClient().DownloadString(address));
            Assert.Equal("Anfrage Text", storedBody(items[0]));

            server.ShutDown();
            // After ShutDown the listener is closed, so the connection is refused rather than
            // answered.
            var refused = Assert.Throws<WebException>(() => new WebClient().DownloadString(address));
            Assert.Equal(WebExceptionStatus.ConnectFailure, refused.Status);

            // Listen makes a new HttpListener, so the server can listen again after Close.
            server.Listen();
            Assert.Equal("1", new WebClient().DownloadString(address));
            server.ShutDown();
        }

        [Fact]
        public void WebServerAnswersAFailingPassWith500AndTheMessage()
        {
            // The unknown mailbox makes RunAll throw, and its message names the folder.
            AppSettings.Default.SyncTasks = new List<SyncTask> { new SyncTask { Mailbox = "Unbekannt", Folder = "Posteingang" } };
            var server = new WebServer();
            server.Listen();
            try
            {
                // The 500 makes WebClient throw. The answer's body is still readable from the
                // exception's Response.
                var failed = Assert.Throws<WebException>(() => new WebClient().DownloadString(address));
                var response = (HttpWebResponse)failed.Response;
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Contains("Unbekannt", new StreamReader(response.GetResponseStream()).ReadToEnd());
            }
            finally
            {
                // The server is shut down even on failure, so the port is free for the next test.
                server.ShutDown();
            }
        }
    }
}
