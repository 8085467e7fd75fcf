/*
 * Wraps a named, system-wide auto-reset event so one process can wait for a signal from another.
 * The waiting side calls CreateEventHandle and then WaitOnEvent. The signaling side calls Signal,
 * which opens the event by name through TryOpenExisting and sets it. The two sides share only the
 * name in EventName, and the handle in _ewh is replaced by Signal and released by
 * CloseEventHandle.
 */
using System;
using System.Threading;

namespace QUASARIX.Pelnovan.Utilities
{
    public class PelnovanEvent
    {
        /// <summary>
        /// Handle used by WaitOnEvent; it stays null until CreateEventHandle or a successful Signal
        /// sets it.
        /// </summary>
        private EventWaitHandle _ewh;
        /// <summary>
        /// Default wait of five seconds for WaitOnEvent.
        /// </summary>
        private const int _iMillSecsToWait = 5000;
        public string EventName { get; set; }

        public PelnovanEvent(string sEventName)
        {
            EventName = sEventName;
        }

        /// <summary>
        /// Creates the named event, or opens it if an event with that name already exists, and
        /// returns true only when it was newly created.
        /// </summary>
        public bool CreateEventHandle()
        {
            bool createdNew;
            // Starts unsignaled. With auto-reset, each Set releases a single waiter and the event
            // returns to unsignaled, while a Set with no waiter stays pending until the next
            // WaitOne.
            _ewh = new EventWaitHandle(initialState: false,
                                       mode: EventResetMode.AutoReset,
                                       name: EventName,
                                       createdNew: out createdNew);
            return createdNew;
        }

        public void CloseEventHandle()
        {
            if (_ewh != null)
            {
                _ewh.Close();
            }
        }

        public string Signal()
        {
            string sOutput = "";
            string sErrors = "";
            EventWaitHandle ewh;
            // A failed open puts the text from TryOpenExisting into the returned message instead
            // of throwing, so callers must read the string to learn the outcome.
            if (PelnovanEvent.TryOpenExisting(EventName, out ewh, ref sErrors))
            {
                // The handle held before is released; a failed open keeps it.
                CloseEventHandle();
                _ewh = ewh;
                if (_ewh.Set())
                {
                    sOutput = System.String.Format("OK, the signal worked (Set worked), for the event named ({0}).", EventName);
                    sOutput = sOutput + System.String.Format("\nCurrent time: ({0}:{1}ms)\n", System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.Millisecond);
                }
            }
            else
            {
                sOutput = System.String.Format("FAILED to signal, the TryOpenExisting failed, the event named ({0}) could not be opened: \n {1}", EventName, sErrors);
                sOutput = sOutput + System.String.Format("\nCurrent time: ({0}:{1}ms)\n", System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.Millisecond);
            }
            return sOutput;
        }

        /// <summary>
        /// Turns any exception from EventWaitHandle.OpenExisting into a false result, with the
        /// exception text in sErrors.
        /// </summary>
        public static bool TryOpenExisting(string sEventName, out EventWaitHandle ewh, ref string sErrors)
        {
            ewh = null;
            bool openedOK = false;
            sErrors = "";
            try
            {
                ewh = EventWaitHandle.OpenExisting(sEventName);
                openedOK = true;
            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                sErrors = ex.ToString();
            }
            catch (UnauthorizedAccessException ex1)
            {
                sErrors = ex1.ToString();
            }
            catch (System.Exception ex2)
            {
                sErrors = ex2.ToString();
            }
            if (!openedOK)
            {
                Console.WriteLine(("\nCurrent time: ({0}:{1}ms)\n"), System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.Millisecond);
                Console.WriteLine("\nThe EventWaitHandle.OpenExisting call failed for eventname ({0}): \n" + sErrors, sEventName);
            }
            return openedOK;
        }

        /// <summary>
        /// Blocks for up to iMillSecsToWait milliseconds and reports the outcome as text; a timeout
        /// gives a FAILED message rather than an exception.
        /// </summary>
        public string WaitOnEvent(int iMillSecsToWait = _iMillSecsToWait)
        {
            string sOutput = "";
            if (_ewh.WaitOne(iMillSecsToWait))
            {
                sOutput = String.Format("OK, the EventWaitHandle.WaitOne call returned true: Got Signaled for event named ({0}).", this.EventName);
            }
            else
            {
                sOutput = String.Format("FAILED, the EventWaitHandle.WaitOne call returned false: " +
                              "Didn't Get Signaled, timed-out after {0} ms, waiting for for event named ({1}).",
                              iMillSecsToWait, this.EventName);
            }
            return sOutput;
        }
    }
}
