/*
 * Tests the TelemetryClientTools types (Logger, Spooler, TelemetryClient) by counting the
 * callbacks each send produces, because every send here fails and reports through the handler. The
 * Calls class collects those callbacks from whatever thread raises them and lets a test wait for
 * an exact number. Loggers and spoolers are built through helpers that first check the configured
 * address is loopback. The spooler tests pin down when queued events are sent and how many sends a
 * batch becomes; the last test round-trips an object through the Serialize and Deserialize
 * extension methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelemetryClientTools;
using Xunit;

namespace Tests.Telemetry
{
    // On Mono no channel can be built for the client's binding, so every send ends in the
    // handler's failure path; TeleURL in the tests' App.config points at this machine.
    public class TelemetryTests
    {
        const string ProjectGuid = "0f8fad5b-d9cb-469f-a165-70867728950e";

        // Records handler calls; Expect waits (bounded) for n new calls and checks no more come.
        sealed class Calls
        {
            /// <summary>
            /// Guarded by a lock, since the handler can run on a thread other than the test's.
            /// </summary>
            readonly List<TelemetryEventArgs> _got = new List<TelemetryEventArgs>();
            /// <summary>
            /// Released once per handler call; Expect takes one permit per call it waits for.
            /// </summary>
            readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
            /// <summary>
            /// Index of the first call not yet returned by Expect, so each Expect returns only the
            /// calls that came since the last one.
            /// </summary>
            int _seen;

            public void Handler(object sender, TelemetryEventArgs args)
            {
                lock (_got) _got.Add(args);
                _signal.Release();
            }

            public List<TelemetryEventArgs> Expect(int n)
            {
                // Each expected call may take up to 10 s to arrive.
                for (int i = 0; i < n; i++) Assert.True(_signal.Wait(10000), "the handler was not called within 10 s");
                // A further 200 ms with no signal shows no extra call followed; Expect(0) does
                // only this check.
                Assert.False(_signal.Wait(200), "the handler was called more often than expected");
                lock (_got)
                {
                    // The n calls since the previous Expect, in the order they arrived.
                    var fresh = _got.GetRange(_seen, n);
                    _seen += n;
                    return fresh;
                }
            }
        }

        // Guard before any send: the setting took effect, so the built-in address is never used.
        static string Loopback(string telemetryUrl)
        {
            Assert.StartsWith("https://127.0.0.1:", telemetryUrl);
            return telemetryUrl;
        }

        static Logger NewLogger()
        {
            var logger = new Logger(ProjectGuid, "12");
            Loopback(logger.TelemetryURL);
            return logger;
        }

        static Spooler NewSpooler(int maxEvents)
        {
            var spooler = new Spooler(ProjectGuid, "12", maxEvents);
            Loopback(spooler.TelemetryURL);
            return spooler;
        }

        [Fact]
        public void LogEvent_OneStringAndAList_EachReachTheHandlerOnceAsAFailure()
        {
            var logger = NewLogger();
            var calls = new Calls();

            logger.LogEvent("Calculation started", calls.Handler, 5000);
            var one = calls.Expect(1)[0];
            Assert.False(one.Successful);
            // The exception name in Errors is how the failed channel shows up in these runs.
            Assert.Contains("NotImplementedException", one.Errors);

            // Two events in one list produce one handler call, not one per event.
            logger.LogEvent(new List<ClientTeleEvent> { new ClientTeleEvent { EventData = "a" }, new ClientTeleEvent { EventData = "b", EventType = "Error" } }, calls.Handler, 5000);
            var list = calls.Expect(1)[0];
            Assert.False(list.Successful);
            Assert.Contains("Exception", list.Errors);
        }

        [Fact]
        public void NothingIsSent_ForEmptyDataOrWhenDisabled()
        {
            var logger = NewLogger();
            var calls = new Calls();

            logger.LogEvent("", calls.Handler);
            logger.LogEvent((string)null, calls.Handler);
            // An empty string and null each give one failure, with the same message, before
            // anything is sent.
            foreach (var args in calls.Expect(2))
            {
                Assert.False(args.Successful);
                Assert.Contains("The logging event data variable is empty.", args.Errors);
            }

            // Once disabled, neither LogEvent overload calls the handler.
            logger.Enabled = false;
            logger.LogEvent("x", calls.Handler);
            logger.LogEvent(new List<ClientTeleEvent> { new ClientTeleEvent { EventData = "x" } }, calls.Handler);
            var client = new TelemetryClient(ProjectGuid, "12") { Enabled = false };
            // A disabled client still returns true from GetLatestVersionString and makes no call,
            // which the Expect(0) below confirms.
            Assert.True(client.GetLatestVersionString(12, calls.Handler, 5000));
            calls.Expect(0);
        }

        [Fact]
        public void Spooler_WithMaxEvents3_SendsSevenEventsAs3_3_1()
        {
            var spooler = NewSpooler(3);
            var calls = new Calls();
            var counts = new List<int>();

            for (int i = 1; i <= 7; i++)
            {
                spooler.AddEvent("event " + i, "Information", calls.Handler, 5000);
                counts.Add(spooler.Count);
            }
            // With maxEvents 3, the third event sends the spool and empties it, so counts run
            // 1,2,0 twice. After seven events two sends have gone and one event waits.
            Assert.Equal(new[] { 1, 2, 0, 1, 2, 0, 1 }, counts);
            var sent = calls.Expect(2);

            // Flush sends the one waiting event as a third batch and leaves the spool empty.
            spooler.Flush(calls.Handler, 5000);
            Assert.Equal(0, spooler.Count);
            sent.AddRange(calls.Expect(1));
            Assert.All(sent, args => Assert.False(args.Successful));
        }

        [Fact]
        public void Spooler_SplitsABigBatch_SendLastKeepsTheSpool_MaxEvents0SendsOnlyOnFlush()
        {
            var calls = new Calls();

            var spooler = NewSpooler(3);
            // Seven events added at once at maxEvents 3 become three sends, 3, 3 and 1, and the
            // remainder of 1 is sent too rather than kept.
            spooler.AddEvents(Enumerable.Range(1, 7).Select(i => new ClientTeleEvent { EventData = "event " + i }), calls.Handler, 5000);
            Assert.Equal(0, spooler.Count);
            calls.Expect(3);

            var unlimited = NewSpooler(0);
            // AddEvent returns the spooler, so calls chain. With maxEvents 0 nothing is sent
            // automatically.
            unlimited.AddEvent("a", "Information", calls.Handler, 5000).AddEvent("b", "Error", calls.Handler, 5000);
            Assert.Equal(2, unlimited.Count);
            calls.Expect(0);

            // SendLast sends once but leaves both events in the spool.
            unlimited.SendLast(calls.Handler, 5000);
            Assert.Equal(2, unlimited.Count);
            calls.Expect(1);

            unlimited.Flush(calls.Handler, 5000);
            Assert.Equal(0, unlimited.Count);
            calls.Expect(1);
            // Flushing an empty spool makes no call.
            unlimited.Flush(calls.Handler, 5000);
            calls.Expect(0);
        }

        [Fact]
        public void TelemetryClient_GetLatestVersionStringAndCheckForNewerVersion_ReportTheFailure()
        {
            var client = new TelemetryClient(ProjectGuid, "12");
            Loopback(client.TelemetryURL);
            var calls = new Calls();

            Assert.True(client.GetLatestVersionString(12, calls.Handler, 5000));
            var args = calls.Expect(1)[0];
            Assert.False(args.Successful);
            Assert.Contains("NotImplementedException", args.Errors);

            // With no answer from the server, CheckForNewerVersion returns false, sets the error
            // text, and leaves version and url as empty strings rather than null.
            bool newer = client.CheckForNewerVersion("1.0.0", out string version, out string url, out string error, out string detail);
            Assert.False(newer);
            Assert.Equal("Version information could not be retrieved from remote server.", error);
            Assert.Equal("", version);
            Assert.Equal("", url);
        }

        /// <summary>
        /// A nested list and a dictionary: the two shapes the round trip below must keep.
        /// </summary>
        public class Bag
        {
            public List<ClientTeleEvent> Events { get; set; }
            public Dictionary<string, int> Counts { get; set; }
        }

        [Fact]
        public void Serialize_ThenDeserialize_KeepsANestedListAndADictionary()
        {
            var bag = new Bag
            {
                Events = new List<ClientTeleEvent> { new ClientTeleEvent { EventData = "a <b> & c", EventType = "Error" }, new ClientTeleEvent() },
                Counts = new Dictionary<string, int> { ["doses"] = 5, ["patients"] = 30 }
            };

            var back = bag.Serialize().Deserialize<Bag>();

            // Compares four fields of each event as tuples, so the default dates and thread ids
            // must come back equal as well.
            Assert.Equal(bag.Events.Select(e => (e.EventData, e.EventType, e.EventDate, e.ThreadId)), back.Events.Select(e => (e.EventData, e.EventType, e.EventDate, e.ThreadId)));
            Assert.Equal(bag.Counts, back.Counts);
        }
    }
}
