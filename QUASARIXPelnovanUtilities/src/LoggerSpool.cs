/*
 * Queues telemetry events in memory and sends them through a Logger in batches. AddEvent appends
 * an event and calls Flush when MaxEvents is positive and the queue has reached it. Flush sends
 * batches of at most MaxEvents and then the remainder, and with MaxEvents zero the whole queue
 * goes in one call. SendLast sends only the newest queued event. Each public method returns the
 * instance so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelemetryClientTools;

namespace QUASARIX.Pelnovan.Utilities
{
    public class LoggerSpool
    {
        public LoggerSpool(string projectGUID, string projectVersionID, int maxEvents = 0)
        {
            _logger = new Logger(projectGUID, projectVersionID);
            _spool = new List<ClientTeleEvent>();
            this.MaxEvents = maxEvents;
        }
        public int Count { get { return _spool.Count; } }

        public int MaxEvents { get; set; }

        public string TelemetryURL { get { return _logger.TelemetryURL; } }

        /// <summary>
        /// Example: with MaxEvents 3, the third AddEvent brings Count to 3 and triggers a flush.
        /// </summary>
        public LoggerSpool AddEvent(string data, string eventType = "Information", EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            ClientTeleEvent teleSpextimerEvent = new ClientTeleEvent();
            teleSpextimerEvent.EventData = data;
            teleSpextimerEvent.EventType = eventType;
            _spool.Add(teleSpextimerEvent);
            FlushIfSpoolOversized(usersEventHandler, msToWait);
            return this;
        } // AddEvent

        public LoggerSpool Flush(EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            if (_spool.Count > 0)
            {
                if (this.MaxEvents > 0)
                {
                    try
                    {
                        // The test is strictly greater than, so a spool of exactly MaxEvents is
                        // left for the final send below. Example: with MaxEvents 3, seven queued
                        // events go out as 3, 3, then 1, and six go out as 3 then 3.
                        while (this._spool.Count > this.MaxEvents)
                        {
                            // GetRange passes a copy of the first MaxEvents events, and they are
                            // removed only after LogEvent returns.
                            _logger.LogEvent(this._spool.GetRange(0, MaxEvents), usersEventHandler, msToWait);
                            this._spool.RemoveRange(0, MaxEvents);
                        }
                    }
                    catch (Exception exX)
                    {
                        // A failure in a batch is reported to the caller's handler, if any,
                        // instead of being thrown, and the events still queued are then sent
                        // together by the final send.
                        TelemetryEventArgs tEventArgs = new TelemetryEventArgs();
                        tEventArgs.DataToBeLogged = "No data; exception thrown IN LoggerSpool";
                        string sMessage = String.Format("{0}Caught exception: {0}{1}", Environment.NewLine, exX.ToString());
                        tEventArgs.Errors = sMessage;
                        tEventArgs.Successful = false;

                        if (usersEventHandler != null)
                        {
                            usersEventHandler(this, tEventArgs);
                        }
                    }
                } // if maxEvents > 0
                // This also sends whatever the batch loop left, or the whole spool when MaxEvents
                // is zero.
                if (this._spool.Count > 0)
                {                     
                    _logger.LogEvent(_spool, usersEventHandler, msToWait);
                    _spool.Clear();
                } // if remaining
            }
            return this;
        } // Flush

        public LoggerSpool SendLast(EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            if (_spool.Count > 0)
            {
                try
                {
                    // The event stays in the spool, so a later Flush sends it again.
                    var lastEvent = _spool.Last();
                    _logger.LogEvent(new List<ClientTeleEvent>() { lastEvent }, usersEventHandler, msToWait);                    
                }
                catch (Exception exX)
                {
                    TelemetryEventArgs tEventArgs = new TelemetryEventArgs();
                    tEventArgs.DataToBeLogged = "No data; exception thrown IN LoggerSpool";
                    string sMessage = String.Format("{0}Caught exception: {0}{1}", Environment.NewLine, exX.ToString());
                    tEventArgs.Errors = sMessage;
                    tEventArgs.Successful = false;

                    if (usersEventHandler != null)
                    {
                        usersEventHandler(this, tEventArgs);
                    }
                }
            }
            return this;
        } // SendLast

        public LoggerSpool FlushIfSpoolOversized(EventHandler<TelemetryEventArgs> usersEventHandler = null, int msToWait = 0)
        {
            if ((MaxEvents > 0) && (_spool.Count >= MaxEvents))
            {
                Flush(usersEventHandler, msToWait);
            }
            return this;
        }

        Logger _logger;
        List<ClientTeleEvent> _spool;
    }
}
