using System.Diagnostics;
using System.Text;
using OutlookSyncDb.Shared;

namespace OutlookSyncDb.Log
{
    /// <summary>
    /// The event ids of the log entries; from ServiceStartingAborted on they are written as errors.
    /// </summary>
    public enum EventIdType
    {
        ServiceStarting = 1,
        ServiceStarted,
        ServiceStopped,
        ServiceStartingAborted = 100,
        LiveSyncFailed,
        RemoteStartFailed
    }

    public class NameValuePair
    {
        public NameValuePair(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public static class LogWriter
    {
        /// <summary>
        /// Writes one entry under the product's event source: the message, then a "Name: Value"
        /// line for each pair.
        /// </summary>
        public static void Write(string message, EventIdType eventId, params NameValuePair[] values)
        {
            var text = new StringBuilder(message);
            foreach (NameValuePair pair in values)
            {
                text.AppendLine().Append(pair.Name).Append(": ").Append(pair.Value);
            }

            EventLog.WriteEntry(SharedConstants.EventLogSource, text.ToString(),
                eventId >= EventIdType.ServiceStartingAborted ? EventLogEntryType.Error : EventLogEntryType.Information, (int)eventId);
        }
    }
}
