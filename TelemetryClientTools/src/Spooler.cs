/*
 * Buffers client events in memory and hands them to its own Logger in batches. When MaxEvents is
 * above 0, an add that brings the count to MaxEvents triggers Flush; at 0 or below, events wait
 * until Flush is called. Flush sends full batches of MaxEvents while more than MaxEvents remain,
 * then sends the rest in one call. The handler and msToWait are passed through to every LogEvent
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelemetryClientTools
{
    public class Spooler
    {
        private Logger _logger = null;
        private List<ClientTeleEvent> _spool = null;


        /// <summary>
        /// A maxEvents of 0 turns off automatic flushing.
        /// </summary>
        public Spooler(string projectGUID, string projectVersionID, int maxEvents = 0)
        {
            _logger     = new Logger(projectGUID, projectVersionID);
            _spool      = new List<ClientTeleEvent>();
            this.MaxEvents = maxEvents;
        }


        public int  Count       { get { return _spool.Count; } }
        public int  MaxEvents   { get; set; }
        public string TelemetryURL
        {
            get { return _logger.TelemetryURL; }
        }


        public Spooler AddEvent(
                                string data,
                                string eventType = "Information",
                                EventHandler<TelemetryEventArgs> usersEventHandler = null,
                                int msToWait = 0)
        {
            // The event's date and thread ID are taken here, at add time, not when it is sent.
            var tEvent          = new ClientTeleEvent();
            tEvent.EventData    = data;
            tEvent.EventType    = eventType;

            _spool.Add(tEvent);
            this.FlushIfSpoolOversized(usersEventHandler, msToWait);
            return this;
        }


        public Spooler AddEvents(
                                IEnumerable<ClientTeleEvent> events,
                                EventHandler<TelemetryEventArgs> usersEventHandler = null,
                                int msToWait = 0)
        {
            // A null sequence makes AddRange throw ArgumentNullException, which is not caught
            // here.
            _spool.AddRange(events);
            this.FlushIfSpoolOversized(usersEventHandler, msToWait);
            return this;
        }


        /// <summary>
        /// With MaxEvents 3 and 7 spooled events, the loop sends two batches of 3 and leaves 1 for
        /// the final call. With 6 events it sends one batch, since 3 &gt; 3 is false, and the final
        /// call sends the other 3.
        /// </summary>
        public Spooler Flush(
                            EventHandler<TelemetryEventArgs> usersEventHandler = null,
                            int msToWait = 0)
        {
            if (_spool.Count > 0)
            {
                if (this.MaxEvents > 0)
                {
                    try
                    {
                        // If 'big', send in MaxEvents batches.
                        while (_spool.Count > this.MaxEvents)
                        {
                            // GetRange copies the batch, so removing it from the spool afterwards
                            // does not touch what was sent.
                            _logger.LogEvent(_spool.GetRange(0, this.MaxEvents), usersEventHandler, msToWait);
                            _spool.RemoveRange(0, this.MaxEvents);
                        }
                    }
                    catch (Exception exe)
                    {
                        // LogEvent reports its own failures, so this catch sees only exceptions
                        // that escape it. The unsent batch stays in the spool, and the block below
                        // sends everything left in one call.
                        TelemetryEventArgs args = new TelemetryEventArgs();
                        args.DataToBeLogged = "No data; exception thrown IN Spooler";
                        string sMsg = $"{Environment.NewLine}Caught exception: {Environment.NewLine}{exe.ToString()}";
                        args.Errors = sMsg;
                        args.Successful = false;

                        if (usersEventHandler != null)
                            usersEventHandler(this, args);
                    }
                }

                //  Send last little bit.
                if (_spool.Count > 0)
                {
                    // Clearing right after is fine because LogEvent copies the events before it
                    // returns.
                    _logger.LogEvent(_spool, usersEventHandler, msToWait);
                    _spool.Clear();
                }
            }

            return this;
        }

        
        public Spooler SendLast(
                                EventHandler<TelemetryEventArgs> usersEventHandler = null,
                                int msToWait = 0)
        {
            if (_spool.Count > 0)
            {
                try
                {
                    // Only the newest event is sent, and it stays in the spool, so a later Flush
                    // sends it again.
                    _logger.LogEvent(new List<ClientTeleEvent>() { _spool.Last() }, usersEventHandler, msToWait);
                }
                catch (Exception exe)
                {
                    TelemetryEventArgs args = new TelemetryEventArgs();
                    args.DataToBeLogged = "No data; exception thrown IN Spooler";
                    string sMsg = $"{Environment.NewLine}Caught exception: {Environment.NewLine}{exe.ToString()}";
                    args.Errors = sMsg;
                    args.Successful = false;

                    if (usersEventHandler != null)
                        usersEventHandler(this, args);
                }

            }

            return this;
        }


        public Spooler FlushIfSpoolOversized(
                                            EventHandler<TelemetryEventArgs> usersEventHandler = null,
                                            int msToWait = 0)
        {
            if (this.MaxEvents > 0)
            {
                // Reaching the limit exactly is enough: with MaxEvents 5, the fifth add flushes
                // all five in one call.
                if (_spool.Count >= this.MaxEvents) this.Flush(usersEventHandler, msToWait);
            }

            return this;
        }

    }
}
