/*
 * Holds one client-side event. The constructor stamps the current local time with its offset, the
 * type "Information" and the constructing thread's managed ID, so callers usually set only
 * EventData.
 */
using System;


namespace TelemetryClientTools
{
    public class ClientTeleEvent
    {
        public string EventData     { get; set; }
        public DateTimeOffset EventDate   { get; set; }
        public string EventType     { get; set; }
        public int ThreadId         { get; set; }


        public ClientTeleEvent()
        {
            this.EventDate          = DateTimeOffset.Now;
            this.EventType          = "Information";
            this.ThreadId           = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }
}
