/*
 * Tests the static BOINsimulation. The Design helper constructs a simulation, which stores the
 * design in static members, and then builds the boundary table while capturing what it prints. The
 * tests then read Boundaries, run Simulate and read ScenarioSummary and PrintSummary, or call
 * SelectMTD and pava directly. Every test builds its design and boundaries before it simulates or
 * selects. Because the state is static, the class joins a collection that does not run in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BOIN;
using Xunit;

namespace Tests.Boin
{
    // BOINsimulation keeps its design, boundaries and summary in static fields.
    [CollectionDefinition("BOIN static state", DisableParallelization = true)]
    public class BoinStaticState { }

    [Collection("BOIN static state")]
    public class BoinSimulationTests
    {
        /// <summary>
        /// Marks boundary cells where no count applies. It is printed as 2147483647, as the
        /// printed-text check shows.
        /// </summary>
        const int NA = BOINsimulation.iNotApplicableFlag;

        // Target 0.3, cutoffs 0.18/0.42, elimination 0.95, offset 0.05; early stop never reached.
        static string Design(int numCohorts, int startDose, bool extraSafe, int numTrials, params double[][] probs)
        {
            var scenarios = probs.Select((p, i) => new Scenario { Name = "S" + (i + 1), TrueProbabilities = p }).ToList();
            // Arguments in order: target, cohorts, cohort size 3, early stop 100, the two cutoffs,
            // elimination 0.95, extra-safe, offset, scenarios, start dose, trials. The new object
            // is not kept; later calls read BOINsimulation's static members.
            new BOINsimulation(0.3, numCohorts, 3, 100, 0.18, 0.42, 0.95, extraSafe, 0.05, scenarios, startDose, numTrials);
            return Printed(BOINsimulation.GetBoundary);
        }

        /// <summary>
        /// Console.Out is restored in finally, so an action that throws does not leave later tests
        /// writing into this StringWriter.
        /// </summary>
        static string Printed(Action action)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static int[] Row(BOINsimulation.eBoundaryTypes row)
        {
            var b = BOINsimulation.Boundaries;
            // Uses the enum value as the row index and reads one cell per column, that is, one
            // cell for each possible number of patients treated.
            return Enumerable.Range(0, b.GetLength(1)).Select(i => b[(int)row, i]).ToArray();
        }

        [Fact]
        public void BoundaryTable_ForTarget03And30Patients_MatchesTheTableAndIsPrinted()
        {
            // With 10 cohorts of 3 the table has 30 columns, for 1 to 30 patients. The single
            // scenario and single trial only matter for the constructor.
            string text = Design(10, 1, true, 1, new[] { 0.3 });

            Assert.Equal(Enumerable.Range(1, 30), Row(BOINsimulation.eBoundaryTypes.eNumPatientsTreated));
            // Read by column: with 4 patients treated, escalation needs 0 DLTs; with 5 patients,
            // up to 1 DLT is allowed.
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 4, 5, 5, 5, 5, 6, 6, 6, 6, 7 },
                Row(BOINsimulation.eBoundaryTypes.eEscalate));
            Assert.Equal(new[] { 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 5, 5, 6, 6, 6, 7, 7, 7, 8, 8, 8, 9, 9, 9, 10, 10, 11, 11, 11 },
                Row(BOINsimulation.eBoundaryTypes.eDe_escalate));
            // Elimination is not applied to 1 or 2 patients, so those two cells hold NA.
            Assert.Equal(new[] { NA, NA, 3, 3, 4, 4, 5, 5, 5, 6, 6, 7, 7, 8, 8, 8, 9, 9, 9, 10, 10, 11, 11, 11, 12, 12, 12, 13, 13, 14 },
                Row(BOINsimulation.eBoundaryTypes.eEliminate));
            // Stop row uses 0.95 - 0.05: never later than elimination.
            Assert.Equal(new[] { NA, NA, 2, 3, 3, 4, 4, 4, 5, 5, 6, 6, 6, 7, 7, 8, 8, 8, 9, 9, 9, 10, 10, 10, 11, 11, 12, 12, 12, 13 },
                Row(BOINsimulation.eBoundaryTypes.eStop));

            var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(5, lines.Length);
            // Index 1 is the escalation row and index 3 the elimination row. Counts are
            // right-aligned in three-character fields, and NA is printed in full.
            Assert.StartsWith("Escalate if # of DLT <=     0  0  0  0  1  1", lines[1]);
            Assert.StartsWith("Eliminate if # of DLT >=   2147483647 2147483647  3  3  4  4", lines[3]);
        }

        [Fact]
        public void Simulate_SafeAndToxicScenarios_SummariesAddUpAndEachScenarioIsPrinted()
        {
            // Two scenarios of five doses with 300 trials each. The second is toxic from dose 1
            // onward (0.6).
            Design(10, 1, false, 300,
                new[] { 0.05, 0.1, 0.2, 0.3, 0.45 },
                new[] { 0.6, 0.7, 0.8, 0.9, 0.95 });
            BOINsimulation.Simulate();
            // There are five rows per scenario. Column 0 is the 1-based dose, 1 the selection %, 2
            // the average patients, 3 the average toxicities; columns 4 to 6 (scenario totals and
            // early-stop %) are read from each scenario's first row.
            var s = BOINsimulation.ScenarioSummary;

            var early = new double[2];
            for (int sc = 0; sc < 2; sc++)
            {
                double select = 0, patients = 0, toxicities = 0;
                for (int d = 0; d < 5; d++)
                {
                    Assert.Equal(d + 1, s[5 * sc + d, 0]);
                    select += s[5 * sc + d, 1];
                    patients += s[5 * sc + d, 2];
                    toxicities += s[5 * sc + d, 3];
                }
                early[sc] = s[5 * sc, 6];
                // Each trial either selects a dose or stops early, so the selection percentages
                // plus the early-stop percentage make 100.
                Assert.Equal(100.0, select + early[sc], 6);
                Assert.Equal(patients, s[5 * sc, 4], 9);
                Assert.Equal(toxicities, s[5 * sc, 5], 9);
                // A trial treats at least one cohort (3 patients) and at most 10 cohorts of 3 (30
                // patients).
                Assert.InRange(patients, 3.0, 30 + 1e-9);
            }
            Assert.True(early[1] > 90 && early[0] < 10, $"early stops {early[0]} / {early[1]}");
            // The safe scenario picks dose 4 (p = 0.3) most often.
            Assert.Equal(3, Enumerable.Range(0, 5).OrderByDescending(d => s[d, 1]).First());

            // StringSplitOptions.None keeps every line whole, so the Contains checks below must
            // match a full printed line exactly.
            var lines = Printed(BOINsimulation.PrintSummary).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(2, lines.Count(l => l.StartsWith("Selection percentage at each dose level")));
            for (int sc = 0; sc < 2; sc++)
            {
                // The expected text uses the default double formatting, so the printed number must
                // be formatted the same way.
                Assert.Contains("Average number of patients: " + s[5 * sc, 4], lines);
                Assert.Contains("Average number of toxicities: " + s[5 * sc, 5], lines);
                Assert.Contains("Percentage of early stopping due to toxicity: " + s[5 * sc, 6], lines);
            }
        }

        [Fact]
        public void Simulate_TrialEndingWithoutMTDUnstopped_CountsAsEarlyStop()
        {
            // Start at dose 2: trials that eliminate doses 2-3 without ever treating dose 1 have no MTD.
            Design(4, 2, false, 5000, new[] { 0.05, 0.6, 0.6 });
            BOINsimulation.Simulate();
            var s = BOINsimulation.ScenarioSummary;

            // Three doses: selections of doses 1 to 3 plus early stops still total 100%, because
            // trials without an MTD are counted as early stops.
            Assert.Equal(100.0, s[0, 1] + s[1, 1] + s[2, 1] + s[0, 6], 6);
            Assert.True(s[0, 6] > 0);
        }

        [Fact]
        public void SelectMTD_OnTallies_GivesDoseIsotonicEstimatesAndQuantiles()
        {
            // SelectMTD reads the boundaries built here: 30 patients, extra-safe off.
            Design(10, 1, false, 1, new[] { 0.3 });
            // Rows: patients, toxicities; dose 2 (2/6) is above dose 3 (1/6), dose 4 untreated.
            MTDstats r = BOINsimulation.SelectMTD(new int[,] { { 3, 6, 6, 0 }, { 0, 2, 1, 0 } });

            // Doses pooled below the target: the tie goes to the higher one; above it, to the lower.
            Assert.Equal(2, r.SelectedMTD);
            // Estimates 0, then 2/3 and 1/3 pooled to 0.5 each. Doses 2 and 3 tie above the
            // target, so the lower one, index 1, is chosen.
            Assert.Equal(1, BOINsimulation.SelectMTD(new int[,] { { 3, 3, 3 }, { 0, 2, 1 } }).SelectedMTD);
            Assert.Equal(0.01612903226, r.PostEstimate[0], 8);
            Assert.Equal(0.2360240027, r.PostEstimate[1], 8);
            // Doses 2 and 3 are pooled, so their estimates are equal.
            Assert.Equal(r.PostEstimate[1], r.PostEstimate[2], 12);
            Assert.Equal(new[] { 0.01296353682, 0.3560239911, 0.3560239911 }, r.ProbOverdose.Take(3), new Tol(1e-8));
            // With 0 DLTs in 3 patients, the lower 2.5% quantile is effectively zero.
            Assert.InRange(r.Quantile_025[0], 0.0, 1e-12);
            Assert.Equal(new[] { 0.05519964826, 0.006069398521 }, r.Quantile_025.Skip(1).Take(2), new Tol(1e-8));
            Assert.Equal(new[] { 0.1960389709, 0.7162241744, 0.5265853490 }, r.Quantile_975.Take(3), new Tol(1e-8));
            // Dose 4 has no patients, so every output array holds the NA flag for it.
            Assert.Equal(BOINsimulation.dNAdoubleFlag, r.PostEstimate[3]);
            Assert.Equal(BOINsimulation.dNAdoubleFlag, r.Quantile_025[3]);
            Assert.Equal(BOINsimulation.dNAdoubleFlag, r.Quantile_975[3]);
            Assert.Equal(BOINsimulation.dNAdoubleFlag, r.ProbOverdose[3]);

            // Eliminating dose 2 (3/3) drops dose 3 too, though 0/3 there.
            Assert.Equal(0, BOINsimulation.SelectMTD(new int[,] { { 3, 3, 3 }, { 0, 3, 0 } }).SelectedMTD);
            // Lowest dose over the elimination boundary: no MTD.
            Assert.Equal(NA, BOINsimulation.SelectMTD(new int[,] { { 3, 3 }, { 3, 0 } }).SelectedMTD);
            // 2/3 at the lowest dose: only the extra-safe stop row ends it.
            Assert.Equal(0, BOINsimulation.SelectMTD(new int[,] { { 3, 0 }, { 2, 0 } }).SelectedMTD);
            // Rebuilding the design with extra-safe on changes the lowest-dose case from dose 0 to
            // no MTD.
            Design(10, 1, true, 1, new[] { 0.3 });
            Assert.Equal(NA, BOINsimulation.SelectMTD(new int[,] { { 3, 0 }, { 2, 0 } }).SelectedMTD);

            // pava pools a decreasing pair by weight; a pooled block above the next value takes it in.
            Assert.Equal(new[] { 0.35, 0.35, 0.6 }, BOINsimulation.pava(new[] { 0.5, 0.3, 0.6 }, new[] { 1.0, 3.0, 1.0 }), new Tol(1e-12));
            // 0.6 and 0.4 pool to 0.5, which is still above 0.2, so all three pool to (0.6 + 0.4 +
            // 0.2)/3 = 0.4.
            Assert.Equal(new[] { 0.4, 0.4, 0.4 }, BOINsimulation.pava(new[] { 0.6, 0.4, 0.2 }, new[] { 1.0, 1.0, 1.0 }), new Tol(1e-12));
        }

        /// <summary>
        /// Compares doubles within an absolute tolerance in sequence assertions. GetHashCode
        /// returns a constant, so hashing can never separate two values that Equals counts as
        /// equal.
        /// </summary>
        class Tol : IEqualityComparer<double>
        {
            readonly double _eps;
            public Tol(double eps) { _eps = eps; }
            public bool Equals(double a, double b) => Math.Abs(a - b) <= _eps;
            public int GetHashCode(double d) => 0;
        }
    }
}
