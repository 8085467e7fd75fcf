/*
 * Exercises the QUASARIX domain types in three ways: an XmlSerializer round trip of a full SimData
 * saved under one culture and loaded under another, FileProcessor reading, sorting and saving a
 * temporary folder tree, and the fixed rules of Patient and DiscreteTreatmentDecision. Each test
 * builds its own data and puts back what it changes: the thread culture in one case, the temporary
 * folder in another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using BOIN;
using QUASARIX.Pelnovan.Utilities;
using Xunit;

namespace Tests.Quasarix
{
    public class QuasarixTests
    {
        // The flowchart's non-ASCII text must survive (SetData once encoded ASCII), and a patient's
        // dates with their time of day when saved under one date culture and loaded under another.
        [Fact]
        public void SimDataSurvivesXmlRoundTrip()
        {
            var sim = new SimData { NumberOfSimulations = 500, Seed = 7 };
            sim.TrialDesign.TargetToxicityProbability = 0.3;
            sim.TrialDesign.MaximumSampleSizeForSubTrials = new[] { 12, 9 };
            // A one-dimensional TrueProbabilities; after loading, GetTrueProbabilities returns it
            // as a 3x1 array, one row per dose.
            sim.Scenarios.Add(new Scenario { Name = "single", TrueProbabilities = new[] { 0.1, 0.2, 0.35 } });
            var combo = new Scenario { Name = "combo" };
            // A 2x3 combination table, expected back unchanged.
            combo.SetTrueProbabilities(new[,] { { 0.05, 0.1, 0.2 }, { 0.1, 0.3, 0.5 } });
            sim.Scenarios.Add(combo);
            // Both dates carry a time of day; OutcomeCode tslYES should read back with the
            // description "toxicity".
            sim.Patients.Add(new Patient { PID = 3, DoseIndexA = 1, DoseIndexB = 2, OutcomeCode = ThreeStateLogical.tslYES,
                EntryDate = new DateTime(2024, 3, 5, 14, 30, 0), UpdatedDate = new DateTime(2024, 3, 20, 9, 15, 0) });
            // With trial data set, the loaded object is expected to report IsTrialConduct as true.
            sim.SetTrialData(new[,] { { 3, 3, 0 }, { 0, 1, 0 } });
            sim.Flowchart = new GenericFileEntity { FileName = "flow.txt", FileType = GenericFileEntity.FileTypes.eText };
            // The "µ" is outside ASCII, so any ASCII step in storing the text would change it.
            sim.Flowchart.SetData(new List<string> { "step 1", "10 µg/kg" });

            var ser = new XmlSerializer(typeof(SimData));
            var text = new StringWriter();
            // The thread's culture is kept here and restored in finally, so later tests on this
            // thread see no change.
            var culture = Thread.CurrentThread.CurrentCulture;
            SimData back;
            try
            {
                // de-DE writes 0.3 as "0,3" and puts the day before the month, while en-US expects
                // "0.3" and the month first, so any culture-dependent formatting of numbers or
                // dates fails to load or loads wrong values.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                ser.Serialize(text, sim);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                back = (SimData)ser.Deserialize(new StringReader(text.ToString()));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // 7u: the assertion compares against an unsigned Seed.
            Assert.Equal(7u, back.Seed);
            Assert.Equal(500, back.NumberOfSimulations);
            Assert.Equal(0.3, back.TrialDesign.TargetToxicityProbability);
            Assert.Equal(new[] { 12, 9 }, back.TrialDesign.MaximumSampleSizeForSubTrials);
            Assert.Equal(new[] { "single", "combo" }, back.Scenarios.Select(s => s.Name));
            // The single scenario comes back as three rows of one column each.
            Assert.Equal(new[,] { { 0.1 }, { 0.2 }, { 0.35 } }, back.Scenarios[0].GetTrueProbabilities());
            Assert.Equal(new[,] { { 0.05, 0.1, 0.2 }, { 0.1, 0.3, 0.5 } }, back.Scenarios[1].GetTrueProbabilities());
            Assert.Equal(new[,] { { 3, 3, 0 }, { 0, 1, 0 } }, back.GetTrialData());
            Assert.True(back.IsTrialConduct());
            var p = back.Patients.Single();
            Assert.Equal(new[] { 3, 1, 2 }, new[] { p.PID, p.DoseIndexA, p.DoseIndexB });
            Assert.Equal("toxicity", p.OutcomeDescription);
            Assert.Equal(new[] { new DateTime(2024, 3, 5, 14, 30, 0), new DateTime(2024, 3, 20, 9, 15, 0) }, new[] { p.EntryDate, p.UpdatedDate });
            Assert.Equal("flow.txt", back.Flowchart.FileName);
            Assert.Equal(new[] { "step 1", "10 µg/kg" }, back.Flowchart.TextData);
        }

        // A file that fails to read must keep its name (it once had none).
        [Fact]
        public void FileProcessorReadsSortsAndSaves()
        {
            string root = Path.Combine(Path.GetTempPath(), "quasarix-" + Guid.NewGuid().ToString("N"));
            string src = Path.Combine(root, "in"), sub = Path.Combine(src, "sub"), dest = Path.Combine(root, "out");
            // Creating the subfolder also creates src, the folder above it.
            Directory.CreateDirectory(sub);
            Directory.CreateDirectory(dest);
            try
            {
                File.WriteAllText(Path.Combine(src, "a.txt"), "line 1\n10 µg/kg\n");
                File.WriteAllText(Path.Combine(src, "run.log"), "started\n");
                // A 4x3 image with one red pixel at (1,1), checked again after it is saved and
                // read back.
                using (var bmp = new Bitmap(4, 3))
                {
                    bmp.SetPixel(1, 1, Color.Red);
                    bmp.Save(Path.Combine(src, "pic.png"), ImageFormat.Png);
                }
                // An unknown extension and a .png holding text: both are expected to land among
                // the failed entities.
                File.WriteAllText(Path.Combine(src, "data.xyz"), "?");
                File.WriteAllText(Path.Combine(src, "broken.png"), "not a png");
                File.WriteAllText(Path.Combine(sub, "deep.txt"), "deep");
                string old = Path.Combine(src, "old.txt");
                File.WriteAllText(old, "old");
                // Dated 2000, before the 2010 cutoff of the first read, so only the second read
                // with DateTime.MinValue picks it up.
                File.SetCreationTime(old, new DateTime(2000, 1, 1));
                File.SetLastWriteTime(old, new DateTime(2000, 1, 1));

                var fp = new FileProcessor();
                // Sorted and comma-joined, so the assertions do not depend on the order the
                // processor lists the files in.
                Func<IReadOnlyList<GenericFileEntity>, string> names = l => string.Join(",", l.Select(e => e.FileName).OrderBy(n => n));
                // The first read skips old.txt as too old and sub/deep.txt because it is in a
                // subfolder; run.log is sorted into the logging list, not the main one.
                fp.ReadFiles(src, new DateTime(2010, 1, 1));
                Assert.Equal("a.txt,pic.png", names(fp.FileEntities));
                Assert.Equal("broken.png,data.xyz", names(fp.FailedFileEntities));
                Assert.Equal("run.log", names(fp.LoggingFileEntities));
                // With no date limit and the third argument true, deep.txt from the subfolder
                // appears too. The failed count staying at 2 shows each read replaces the lists
                // rather than adding to them.
                fp.ReadFiles(src, DateTime.MinValue, true);
                Assert.Equal("a.txt,deep.txt,old.txt,pic.png", names(fp.FileEntities));
                Assert.Equal(2, fp.FailedFileEntities.Count);

                var txt = fp.ReadFile(Path.Combine(src, "a.txt"));
                Assert.Equal(new[] { "line 1", "10 µg/kg" }, txt.TextData);
                Assert.Equal(GenericFileEntity.FileTypes.eLogging, fp.ReadFile(Path.Combine(src, "run.log")).FileType);
                var other = fp.ReadFile(Path.Combine(src, "data.xyz"));
                // An unknown extension still gives an entity, whose text is a single explanatory
                // line.
                Assert.Equal(new[] { "File extension is not known to the program." }, other.TextData);
                var broken = fp.ReadFile(Path.Combine(src, "broken.png"));
                // A file that fails to load keeps its name and is typed eOther.
                Assert.Equal(new object[] { "broken.png", GenericFileEntity.FileTypes.eOther }, new object[] { broken.FileName, broken.FileType });
                // A path that does not exist gives null, not an entity.
                Assert.Null(fp.ReadFile(Path.Combine(src, "missing.txt")));

                // SaveFile writes into dest under each entity's own FileName.
                fp.SaveFile(dest, txt);
                fp.SaveFile(dest, fp.ReadFile(Path.Combine(src, "pic.png")));
                // The lines read earlier are written back joined by "\n" with a trailing "\n",
                // matching the source byte for byte.
                Assert.Equal("line 1\n10 µg/kg\n", File.ReadAllText(Path.Combine(dest, "a.txt")));
                var img = fp.ReadFile(Path.Combine(dest, "pic.png"));
                Assert.Equal(GenericFileEntity.FileTypes.eImage, img.FileType);
                Bitmap bm;
                // GetData hands out a Bitmap that the caller owns; the using block disposes it.
                img.GetData(out bm);
                using (bm)
                {
                    Assert.Equal(new Size(4, 3), bm.Size);
                    Assert.Equal(Color.Red.ToArgb(), bm.GetPixel(1, 1).ToArgb());
                }
            }
            finally
            {
                // Recursive delete in finally removes the whole tree even when an assertion
                // failed.
                Directory.Delete(root, true);
            }
        }

        // DecisionTime must keep the time of day (it once gave the date only).
        [Fact]
        public void PatientAndDecisionRules()
        {
            Assert.Equal(new[] { "no toxicity", "toxicity", "pending" },
                new[] { ThreeStateLogical.tslNO, ThreeStateLogical.tslYES, ThreeStateLogical.tslUNKNOWN }
                    .Select(Patient.OutcomeDescriptionFromOutcomeCode));
            // 9 is not one of the three codes; the description then starts with "No description
            // found".
            Assert.StartsWith("No description found", Patient.OutcomeDescriptionFromOutcomeCode((ThreeStateLogical)9));

            // Setting DoseLevelA to 3 gives DoseIndexA 2, and DoseIndexB 0 gives DoseLevelB 1:
            // each level is its index plus one, whichever side is set.
            var p = new Patient { PID = 999999, DoseLevelA = 3, DoseIndexB = 0 };
            Assert.Equal(new[] { 2, 1 }, new[] { p.DoseIndexA, p.DoseLevelB });
            // Six-digit IDs get the long "Patient ID" label; at 1000000, seven digits, it shortens
            // to "Pat. ID".
            Assert.Equal("Patient ID 999999", p.ShowButton);
            p.PID = 1000000;
            Assert.Equal("Pat. ID 1000000", p.ShowButton);

            var d = new DiscreteTreatmentDecision();
            // A new decision starts as an error, with both treatment indices at -1, cohort 0 and
            // empty ExtraInfo.
            Assert.Equal(TreatmentDecisionStatus.tdsERROR, d.Status);
            Assert.Equal(new[] { -1, -1, 0 }, new[] { d.TreatmentIndexA, d.TreatmentIndexB, d.Cohort });
            Assert.Equal("", d.ExtraInfo);
            d.DecisionTime = new DateTime(2024, 3, 5, 14, 30, 0);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), d.DecisionTime);
        }
    }
}
