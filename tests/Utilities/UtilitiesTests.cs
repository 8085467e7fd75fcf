/*
 * Exercises the Pelnovan utility helpers through their public calls: file reading with a fallback
 * stream, HTML report and accordion assembly, column-padded text matrices, batched telemetry
 * spooling, and named wait events both within this process and through a separate
 * PelnovanEvent.exe run under mono. Each test builds its own objects, so none depends on another's
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using QUASARIX.Pelnovan.Utilities;
using TelemetryClientTools;
using Xunit;

namespace Tests.Utilities
{
    public class UtilitiesTests
    {
        [Fact]
        public void DataReaderWriter_ReadsTheFile_OrTheDefaultStream_AndThrowsWithoutOne()
        {
            var rw = new DataReaderWriter();
            // A fresh GUID in the name keeps parallel or repeated runs from reading each other's
            // file.
            string file = Path.Combine(Path.GetTempPath(), "rw_" + Guid.NewGuid().ToString("N") + ".txt");
            string missing = file + ".missing";
            var dflt = new MemoryStream(Encoding.UTF8.GetBytes("default data"));
            var got = new StringBuilder();
            var errors = new StringBuilder();

            rw.Save(file, "saved data");
            rw.ReadFromDisk(file, dflt, got, errors);
            Assert.Equal("saved data", got.ToString());

            // Cleared so the next assertion sees only the text from the second read.
            got.Clear();
            // A missing file falls back to the default stream, and the test expects no error text
            // to be recorded for it.
            rw.ReadFromDisk(missing, dflt, got, errors);
            Assert.Equal("default data", got.ToString());
            Assert.Equal(0, errors.Length);

            // ThrowsAny also accepts IOException subclasses such as FileNotFoundException when
            // there is neither a file nor a default stream.
            Assert.ThrowsAny<IOException>(() => rw.ReadFromDisk(missing, null, got, errors));
        }

        [Fact]
        public void ReportPage_WithAnAccordionOfTables_IsBalanced()
        {
            var table = new StringBuilder();
            HTMLReportWriter.OpenTable(ref table);
            // The second column's ":F2" format should turn 0.125 into 0.13, and the test expects
            // double.MaxValue to be shown as "---".
            HTMLReportWriter.OutputTableBodyWithColHeaders(new[] { "Dose", "P(tox)" }, new[] { "", ":F2" }, new double[,] { { 1, 0.125 }, { 2, double.MaxValue } }, ref table);
            HTMLReportWriter.CloseTable(ref table);
            HTMLReportWriter.OpenTable(ref table);
            HTMLReportWriter.OutputTableWithSummary("Selection (%)", new[] { "Scenario 1" }, new[] { "Dose", "1", "2" }, new[] { "" }, new double[,] { { 40, 60 } },
                new[] { "Early stop" }, new[] { ":F1" }, new[] { "" }, new[] { 0.0 }, ref table);
            HTMLReportWriter.CloseTable(ref table);

            var page = new StringBuilder();
            HTMLReportWriter.OutputHTMLStyleHeader(ref page);
            page.Append(AccordionHelper.Accordion_JS());
            page.Append(AccordionHelper.Accordion_ULopenTag());
            page.Append(AccordionHelper.Accordion_LI("Scenario {1}", table.ToString()));
            page.Append(AccordionHelper.Accordion_ULcloseTag());
            HTMLReportWriter.EndHTML(ref page);
            string html = page.ToString();

            // The [ >] after the name stops a longer tag sharing the prefix, such as link for li,
            // from being counted as an opening tag.
            foreach (string tag in new[] { "div", "table", "tr", "td", "span", "ul", "li", "body", "html" })
                Assert.Equal(Regex.Matches(html, "<" + tag + "[ >]").Count, Regex.Matches(html, "</" + tag + ">").Count);
            // Commas are swapped for points so the check also passes under cultures that use a
            // decimal comma.
            Assert.Contains(">0.13</td>", html.Replace(',', '.'));
            Assert.Contains(">---</td>", html);
            // The braces in the accordion title must come through unchanged.
            Assert.Contains("Scenario {1}", html);
        }

        [Fact]
        public void StringMatrix_PadsEachColumnToItsWidestEntry()
        {
            var m = new StringMatrix(2, 2);
            m.SetRow(0, new[] { "Dose", "P" });
            m.SetRow(1, new[] { "10", "0.25" });
            // Widths are the longest entry per column: max("Dose", "10") is 4 and max("P", "0.25")
            // is 4.
            Assert.Equal(new[] { 4, 4 }, m.SetColWidths());
            // Each row starts with a newline, and cells are left-aligned to their column width. A
            // column that is followed by another gets two more spaces, so "10" becomes "10" plus
            // four spaces.
            Assert.Equal("\nDose  P   \n10    0.25", m.ToString());
        }

        [Fact]
        public void LoggerSpool_WithMaxEvents3_SendsSevenEventsInThreeBatches()
        {
            var spool = new LoggerSpool("0f8fad5b-d9cb-469f-a165-70867728950e", "12", 3);
            Assert.StartsWith("https://127.0.0.1:", spool.TelemetryURL);
            var results = new List<TelemetryEventArgs>();
            EventHandler<TelemetryEventArgs> handler = (s, e) => { lock (results) results.Add(e); };

            for (int i = 1; i <= 7; i++)
                spool.AddEvent("event " + i, "Information", handler, 5000);
            // With batches of 3, the first six events go out in two sends while adding, leaving
            // one spooled for Flush.
            Assert.Equal(1, spool.Count);
            spool.Flush(handler, 5000);
            Assert.Equal(0, spool.Count);

            // Results arrive through the handler, which locks the list, so the test pauses before
            // counting the three batch reports. Each one is expected to report failure against the
            // loopback URL.
            Thread.Sleep(200);
            Assert.Equal(3, results.Count);
            Assert.All(results, r => Assert.False(r.Successful));
        }

        [Fact]
        public void PelnovanEvent_IsSignalledWithinTheProcess_AndAWaitTimesOut()
        {
            var ev = new QUASARIX.Pelnovan.Utilities.PelnovanEvent("pelnovan_" + Guid.NewGuid().ToString("N"));
            Assert.True(ev.CreateEventHandle());
            Assert.StartsWith("OK, the signal worked", ev.Signal());
            Assert.StartsWith("OK, the EventWaitHandle.WaitOne call returned true", ev.WaitOnEvent(1000));
            // One signal releases only one wait, so this shorter wait times out.
            Assert.StartsWith("FAILED, the EventWaitHandle.WaitOne call returned false", ev.WaitOnEvent(100));
            ev.CloseEventHandle();
        }

        static string RunPelnovanEvent(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelnovanEvent.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full redirected pipe cannot
                // block the child while the test waits on it.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PelnovanEventProgram_PrintsTheFailure_ForAnEventNoProcessCreated()
        {
            Assert.Contains("Results from event.Signal(): FAILED to signal, the TryOpenExisting failed", RunPelnovanEvent("pelnovan_nobody_made_this"));
            // With an empty argument, the program is expected to print nothing.
            Assert.Equal("", RunPelnovanEvent(""));
        }
    }
}
