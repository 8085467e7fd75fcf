/*
 * Tests BOINtrialConductor.GetDecision from start to end against a throwaway application folder.
 * The constructor copies the stub Rscript.exe and the repository's R scripts into it. Decide turns
 * compact cohort strings into Patient records and asks a conductor, named uniquely per test, for a
 * decision. Is checks the returned status, dose indices and ExtraInfo text. Dispose removes the
 * application folder and the working folder the conductor creates under the Personal folder, where
 * R's output file lives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BOIN;
using BOIN_Calculations;
using QUASARIX.Pelnovan.Utilities;
using Xunit;
using S = QUASARIX.Pelnovan.Utilities.TreatmentDecisionStatus;

namespace Tests.Conductor
{
    // GetDecision runs R through an application folder laid out as the README shows:
    // <AppHome>/R holds the application's R scripts (BOIN/R) and bin/i386/Rscript.exe (stubs/R).
    // The conductor sets BOINsimulation's static boundaries, so it shares the BOIN tests' collection.
    [Collection("BOIN static state")]
    public class TrialConductorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own application
        /// folder.
        /// </summary>
        readonly string _app = Path.Combine(Path.GetTempPath(), "boinapp_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Names the conductor's working folder under the Personal folder, which Dispose removes
        /// and the error test reads from.
        /// </summary>
        readonly string _name = "BOINtest_" + Guid.NewGuid().ToString("N");

        public TrialConductorTests()
        {
            string repo = Repo(), r = Path.Combine(_app, "R");
            Directory.CreateDirectory(Path.Combine(r, "bin", "i386"));
            // The stub goes to R/bin/i386; without it GetDecision reports an error that names
            // Rscript.exe.
            File.Copy(Path.Combine(repo, "stubs", "R", "bin", "i386", "Rscript.exe"), Path.Combine(r, "bin", "i386", "Rscript.exe"));
            foreach (string f in Directory.GetFiles(Path.Combine(repo, "BOIN", "R"), "*.R"))
                File.Copy(f, Path.Combine(r, Path.GetFileName(f)));
        }

        public void Dispose()
        {
            Directory.Delete(_app, true);
            // Deletes the working folder the conductor creates under the Personal folder.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _name), true);
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time; two levels up from
        /// tests/Conductor is the repository root.
        /// </summary>
        static string Repo([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        /// <summary>
        /// 12 patients in cohorts of 3 means at most 4 cohorts. A design is single-drug exactly
        /// when drug B has one dose.
        /// </summary>
        static TrialDesign Design(int dosesA, int dosesB) => new TrialDesign
        {
            MaximumSampleSize = 12, CohortSize = 3, EarlyStop = 6, EliminateDoseThreshold = 0.95, Offset = 0.05,
            TargetToxicityProbability = 0.3, AcceptableToxicity_LowerBound = 0.18, AcceptableToxicity_UpperBound = 0.42,
            SingleDrugTrial = dosesB == 1, NumberOfDoses_DrugA = dosesA, NumberOfDoses_DrugB = dosesB,
            StartingDoseLevel_DrugA = 1, StartingDoseLevel_DrugB = 1
        };

        // One string per cohort: dose indices A and B, then each patient's outcome (N no DLT, Y DLT, U pending).
        DiscreteTreatmentDecision Decide(TrialDesign td, params string[] cohorts) => Decide(_app, td, cohorts);

        DiscreteTreatmentDecision Decide(string app, TrialDesign td, params string[] cohorts)
        {
            // For example, "10NYY" becomes three patients in that cohort at dose A index 1 and B
            // index 0, with outcomes no DLT, DLT, DLT. The cohort number is the string's 1-based
            // position.
            var patients = cohorts.SelectMany((c, i) => c.Substring(2).Select(o => new Patient
            {
                Cohort = i + 1, DoseIndexA = c[0] - '0', DoseIndexB = c[1] - '0',
                OutcomeCode = o == 'Y' ? ThreeStateLogical.tslYES : o == 'U' ? ThreeStateLogical.tslUNKNOWN : ThreeStateLogical.tslNO
            })).ToList();
            return new BOINtrialConductor(_name, app).GetDecision(td, patients, DateTime.Today, null);
        }

        static void Is(S status, int a, int b, DiscreteTreatmentDecision d, string text = "")
        {
            // On failure the message carries the actual status and ExtraInfo. An empty text always
            // passes the Contains check.
            Assert.True(status == d.Status, d.Status + ": " + d.ExtraInfo);
            Assert.Equal((a, b), (d.TreatmentIndexA, d.TreatmentIndexB));
            Assert.Contains(text, d.ExtraInfo);
        }

        [Fact]
        public void SingleDrug_UnderACommaDecimalCulture_FollowsTheDesignToItsEnd()
        {
            var culture = CultureInfo.CurrentCulture;
            // German culture uses a comma as its decimal separator; the decisions must still
            // follow the design. The old culture is restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var td = Design(4, 1);
                // With no patients the decision is the starting dose, (0,0).
                Is(S.tdsGO, 0, 0, Decide(td), "starting dose");
                // The second cohort has only 1 of its 3 patients, so it continues at the same
                // dose.
                Is(S.tdsGO, 1, 0, Decide(td, "00NNN", "10N"), "current cohort's dose");
                Is(S.tdsGO, 1, 0, Decide(td, "00NNN"), "(2,1)");
                // 2 DLTs out of 3 at level 2 de-escalate to level 1.
                Is(S.tdsGO, 0, 0, Decide(td, "00NNN", "10NYY"), "(1,1)");
                // A pending outcome (U) makes the conductor wait and name no dose.
                Is(S.tdsWAIT, -1, -1, Decide(td, "00NNN", "10NNU"));
                Is(S.tdsSTOP_EARLY, -1, -1, Decide(td, "00YYY"), "lowest dose is too toxic");
                // 6 patients at level 2 reach EarlyStop; the MTD is then selected
                Is(S.tdsSTOP_EARLY_CONVERGED, 1, 0, Decide(td, "00NNN", "10NYN", "10NNN"), "The MTD is dose combination (2,1)");
                var d = Decide(td, "00NNN", "10NNN", "20NYN", "20NNY");
                Is(S.tdsSTOP_TRIALCOMPLETE, 2, 0, d, "The MTD is dose combination (3,1)");
                // Four cohorts were given; Cohort is 5, one past the last.
                Assert.Equal(5, d.Cohort);
                // At 0.85 level 2 (3/6, Pr(p > 0.3) = 0.874) is eliminated, so the MTD is level 1
                td.MaximumSampleSize = 9;
                td.EliminateDoseThreshold = 0.85;
                Is(S.tdsSTOP_TRIALCOMPLETE, 0, 0, Decide(td, "00NNN", "10NNY", "10NYY"), "The MTD is dose combination (1,1)");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Combination_EscalatesDeEscalatesAndSelectsTheMTD()
        {
            var td = Design(3, 3);
            // After 0/3 at (1,1) the combination design escalates drug A to (2,1).
            Is(S.tdsGO, 1, 0, Decide(td, "00NNN"), "(2,1)");
            // 2 DLTs out of 3 at (2,2) move to (1,2).
            Is(S.tdsGO, 0, 1, Decide(td, "00NNN", "10NNN", "11NYY"), "(1,2)");
            // 2/6 at (2,2) and 12 patients, the maximum, end the trial with (2,2) as the MTD.
            Is(S.tdsSTOP_TRIALCOMPLETE, 1, 1, Decide(td, "00NNN", "10NNN", "11NYN", "11NNY"), "(2,2)");
        }

        [Fact]
        public void Contour_RunsSubtrialsToTheirEnd()
        {
            var td = Design(3, 3);
            td.FindContours = true;
            td.MaximumSampleSizeForSubTrials = new[] { 6, 3, 3 };
            Is(S.tdsGO, 0, 1, Decide(td, "00NNN"), "(1,2)");
            // 1/3 at (1,2) brings subtrial 1 to its 6 patients, so subtrial 2 starts at (2,1).
            Is(S.tdsGO, 1, 0, Decide(td, "00NNN", "01NNY"), "start subtrial 2 at dose combination (2,1)");
            // Subtrial 2 reaches its 3 patients, so subtrial 3 begins.
            Is(S.tdsGO, 2, 0, Decide(td, "00NNN", "01NNY", "10NNN"), "start subtrial 3");
            // The MTD contour is selected and the first drug A level's MTD returned
            var d = Decide(td, "00NNN", "01NNY", "10NNN", "20NNN");
            Is(S.tdsSTOP_TRIALCOMPLETE, 0, 1, d, "exhausting");
            Assert.Contains("The MTD contour includes dose combinations (1,2) (2,1) (3,1)", d.ExtraInfo);
            // 3/3 at (2,1) ends the trial early, with no more subtrials run.
            Is(S.tdsSTOP_EARLY_CONVERGED, 0, 1, Decide(td, "00NNN", "01NNY", "10YYY"), "no more subtrials");
        }

        [Fact]
        public void ROutputPastThePipeBuffer_IsReadWithoutHanging()
        {
            // R prints each of its lines 2000 times, over the 64 KB a pipe holds
            string r = Path.Combine(_app, "R");
            // Each appended line rebinds the function so that one call runs the original 2000
            // times, which multiplies R's output.
            File.AppendAllText(Path.Combine(r, "select.mtd.comb.R"), "f <- select.mtd.comb; select.mtd.comb <- function(...) for (i in 1:2000) f(...)\n");
            File.AppendAllText(Path.Combine(r, "next.comb2_for_winApp.R"), "g <- next.comb2_for_winAPP; next.comb2_for_winAPP <- function(...) for (i in 1:2000) g(...)\n");
            var td = Design(3, 3);
            DiscreteTreatmentDecision Within(params string[] cohorts)
            {
                // Runs GetDecision on a task with a 60-second limit, so a hang fails the test
                // instead of blocking the run.
                var t = Task.Run(() => Decide(td, cohorts));
                Assert.True(t.Wait(60000), "GetDecision still waits for R");
                return t.Result;
            }
            // The extra output must not change the decisions checked earlier without it.
            Is(S.tdsSTOP_TRIALCOMPLETE, 1, 1, Within("00NNN", "10NNN", "11NYN", "11NNY"), "(2,2)");
            td.FindContours = true;
            td.MaximumSampleSizeForSubTrials = new[] { 6, 3, 3 };
            Is(S.tdsGO, 0, 1, Within("00NNN"), "(1,2)");
        }

        [Fact]
        public void Errors_AreReportedInExtraInfo()
        {
            var td = Design(4, 1);
            string noR = Path.Combine(_app, "noR");
            Directory.CreateDirectory(noR);
            // A folder without R/bin/i386/Rscript.exe yields an error whose text names
            // Rscript.exe.
            Is(S.tdsERROR, -1, -1, Decide(noR, td, "00NNN"), "Rscript.exe");
            // At the maximum sample size the lowest dose is eliminated, so R names no dose
            string output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _name, "RunRfromHere", "RstandardOutput.txt");
            // Four cohorts reach the maximum sample size; ExtraInfo points to R's standard-output
            // file, and that file holds R's message.
            Is(S.tdsERROR, -1, -1, Decide(td, "00YYY", "00YNN", "10NNN", "20NNN"), "Check file " + output);
            Assert.Contains("no dose is selected as the MTD", File.ReadAllText(output));
        }
    }
}
