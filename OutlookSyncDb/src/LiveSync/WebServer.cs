using System;
using System.Net;
using System.Text;
using System.Threading;
using OutlookSyncDb.Common;
using OutlookSyncDb.Log;

namespace OutlookSyncDb.LiveSync
{
    /// <summary>
    /// Remote start: each HTTP request on RemoteStartPort runs one pass of the sync tasks and is
    /// answered with the number of items written, or with 500 and the error's message.
    /// </summary>
    public class WebServer
    {
        private HttpListener listener;

        public void Listen()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + AppSettings.Default.ServiceSettings.RemoteStartPort + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start(listener);
        }

        public void ShutDown()
        {
            listener.Close();
        }

        private static void serve(object state)
        {
            var listener = (HttpListener)state;
            while (listener.IsListening)
            {
                try
                {
                    answer(listener.GetContext());
                }
                catch (Exception)
                {
                    // GetContext throws once ShutDown closes the listener, and a request whose
                    // client has gone is dropped.
                }
            }
        }

        private static void answer(HttpListenerContext context)
        {
            string text;
            try
            {
                text = SyncTask.RunAll().ToString();
            }
            catch (Exception ex)
            {
                LogWriter.Write("Fehler beim Remote-Start: " + ex.Message, EventIdType.RemoteStartFailed);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                text = ex.Message;
            }

            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
