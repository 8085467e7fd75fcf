/*
 * Tests FileMenuUtils' New, Open, Save and Save As against HostForm, a stand-alone IFileMenuHelper
 * that records what the menu hands it and answers its questions from public fields. Tests choose
 * between two routes: paths passed straight to FileOpen_AndRead, or Open and Save dialogs answered
 * by the timer in Answering, which types a path or cancels and closes message boxes. Results are
 * read from the returned DialogResult, the host's recorded fields (Xml, Html, Mru, Messages,
 * SavedTo) and the files written under the host's temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using QUASARIX.Pelnovan.Utilities;
using Xunit;

namespace Tests.Utilities
{
    // The host form's side of FileMenuUtils. A design file is "<settings>|<html>"; the embedded
    // default (DefaultDesign.txt) is a resource of this assembly, as it would be of the host's.
    class HostForm : IFileMenuHelper
    {
        /// <summary>
        /// Each HostForm creates its own uniquely named folder when constructed; FullName makes the
        /// path absolute.
        /// </summary>
        public string DataFilesPath { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fm_" + Guid.NewGuid().ToString("N"))).FullName;
        public string DefaultFileName { get; set; } = "Default.txt";
        /// <summary>
        /// A manifest resource name, the namespace followed by the file name.
        /// </summary>
        public string DefaultDataStreamPath { get; set; } = "Tests.Utilities.DefaultDesign.txt";
        /// <summary>
        /// By default HomePath names no folder; one test points it at a real subfolder to show the
        /// dialogs refuse it.
        /// </summary>
        public string HomePath { get; set; } = "/no/such/home";
        public string SoftwareName() => "Trial Designer";
        public string SoftwareNameShort() => "TrialDesigner";
        public string SoftwareName_ShortForMsgBox() => "Trial Designer 1.0";

        /// <summary>
        /// Contents is what Save writes and DataError is reported as a save error; Xml and Html
        /// record the last split that was handed over, and SavedTo the last file written.
        /// </summary>
        public string Contents = "", DataError, Xml, Html, SavedTo;
        public bool Busy;
        public List<string> Mru = new List<string>(), Messages = new List<string>();

        public string GetCurrentViewContentsAsString(ref StringBuilder sbError)
        {
            // StringBuilder.Append with a null string appends nothing, so a null DataError leaves
            // no error.
            sbError.Append(DataError);
            return Contents;
        }
        public void DeserializeAndSetControls(StringBuilder sbXML, StringBuilder sbHTML, StringBuilder sbError, string strFileName)
        {
            Xml = sbXML.ToString();
            Html = sbHTML.ToString();
        }
        public void SeparateHTMLstringIntoXMLandHTML(string sFileContents, ref StringBuilder sbXML, ref StringBuilder sbHTML, ref StringBuilder sbError)
        {
            // Splits at the first '|': "<settings>1</settings>|" gives an empty HTML part, while
            // text with no '|' gives only the error "No settings found.".
            int bar = sFileContents.IndexOf('|');
            if (bar < 0) { sbError.Append("No settings found."); return; }
            sbXML.Append(sFileContents.Substring(0, bar));
            sbHTML.Append(sFileContents.Substring(bar + 1));
        }
        /// <summary>
        /// Records only the file name; the error builder is not looked at.
        /// </summary>
        public void PostSaveUpdate_OrErrorPresentation(string strNameOfFileSavedTo, StringBuilder sbError) => SavedTo = strNameOfFileSavedTo;
        public DateTimeOffset DataLastSavedTime { get; set; }
        public bool IsCurrentDialogValidated() => true;
        /// <summary>
        /// What the "save changes first?" prompt answers; tests set Cancel to stop FileNew.
        /// </summary>
        public DialogResult PromptAnswer = DialogResult.No;
        public DialogResult PromptUser_AndSaveData_IfYes(string sSuffix) => PromptAnswer;
        public bool IsViewReadyForUse { get; set; }
        public bool IsDirty { get; set; }
        public string InputFileName { get; set; } = "Untitled.txt";
        public bool InputFilenameIs_NewDefaultUnsaved { get; set; }
        public string SuggestedNewFilename { get; set; } = "NewDesign.txt";
        public void UpdateFilesOnMRU(string strNameToAdd) => Mru.Add(strNameToAdd);
        public bool BusyDoing_LongCalculations() => Busy;
        public void LogEvent(string sEventMsg, string sEventType = "Information") { }
        public void LogEventAndSendLast(string strMessage) { }
        /// <summary>
        /// Keeps every message text so tests can count and inspect them, and always answers OK.
        /// </summary>
        public DialogResult SendMessage(StringBuilder sbMsg) { Messages.Add(sbMsg.ToString()); return DialogResult.OK; }

        public string Write(string name, string text)
        {
            string path = Path.Combine(DataFilesPath, name);
            File.WriteAllText(path, text);
            return path;
        }
    }

    public class FileMenuTests
    {
        // Answers each Open or Save dialog in turn: a path is typed and accepted, null cancels.
        // Message boxes are closed; their number is returned.
        static int Answering(Action act, params string[] answers)
        {
            // Answers are used in order, and once they run out every further dialog is cancelled.
            var queue = new Queue<string>(answers);
            int boxes = 0;
            // A WinForms timer ticks on the UI thread, and the modal dialog's message loop keeps
            // it ticking while act() is blocked inside it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Copied first, because closing forms during the loop changes
                    // Application.OpenForms.
                    foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                    {
                        if (!f.Visible) continue;
                        // Setting DialogResult on a shown modal form closes it; each message box
                        // closed this way is counted.
                        if (f.GetType().Name.Contains("MessageBox")) { boxes++; f.DialogResult = DialogResult.OK; }
                        else if (f.Text.StartsWith("Open file") || f.Text.StartsWith("Save data file as"))
                        {
                            string answer = queue.Count > 0 ? queue.Dequeue() : null;
                            if (answer == null) { f.DialogResult = DialogResult.Cancel; continue; }
                            // The file-name box is the DropDown-style combo box; the path typed
                            // there is confirmed by clicking Open or Save.
                            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                            f.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                        }
                    }
                };
                timer.Start();
                act();
            }
            return boxes;
        }

        [Fact]
        public void TheDialogs_RefuseForbiddenFolders_ACancelledOrFailedOpenKeepsWhatWasLoaded()
        {
            var host = new HostForm();
            host.HomePath = Directory.CreateDirectory(Path.Combine(host.DataFilesPath, "home")).FullName;
            var menu = new FileMenuUtils(host);
            DialogResult result = DialogResult.None;
            // FileNew first, so the new-unsaved state exists before the cancelled Open.
            Assert.Equal(DialogResult.Yes, menu.FileNew());

            // A null answer cancels the Open dialog; the new-unsaved flag stays set and nothing is
            // added to the recent list.
            Answering(() => result = menu.FileOpen_AndRead(), (string)null);
            Assert.Equal(DialogResult.Cancel, result);
            Assert.True(host.InputFilenameIs_NewDefaultUnsaved);
            Assert.Empty(host.Mru);

            string good = host.Write("good.html", "<settings>1</settings>|");
            Assert.Equal(DialogResult.Yes, menu.FileOpen_AndRead(strFileName: good));
            string forbidden = host.Write(Path.Combine("home", "f.html"), "<settings>f</settings>|");
            // Choosing a file in the home folder raises one message box and brings the dialog
            // back; the null answer then cancels it, and the settings from good.html stay loaded.
            Assert.Equal(1, Answering(() => result = menu.FileOpen_AndRead(), forbidden, null));
            Assert.Equal("<settings>1</settings>", host.Xml);
            // A file with no '|' aborts the Open.
            Answering(() => result = menu.FileOpen_AndRead(), host.Write("bad.html", "no settings here"));
            Assert.Equal(DialogResult.Abort, result);
            // Save still writes to the file last opened.
            host.Contents = "<settings>2</settings>|";
            // The save goes to good.html, the last file opened with success; only that file is on
            // the recent list.
            Assert.Equal(DialogResult.Yes, menu.FileSave());
            Assert.Equal(host.Contents, File.ReadAllText(good));
            Assert.Equal(new[] { good }, host.Mru);

            string saveInHome = Path.Combine(host.HomePath, "new.html");
            // Saving into the home folder is refused with one message box and the dialog comes
            // back; cancelling it returns No and no file is created.
            Assert.Equal(1, Answering(() => result = menu.FileSaveAs(), saveInHome, null));
            Assert.Equal(DialogResult.No, result);
            Assert.False(File.Exists(saveInHome));
        }

        [Fact]
        public void FileNew_LoadsTheDefaultFile_ThenTheHostsEmbeddedDefaultEveryTime()
        {
            var host = new HostForm();
            string defaultFile = host.Write(host.DefaultFileName, "<settings>file</settings>|<p>file</p>");
            var menu = new FileMenuUtils(host);

            // A Default.txt in the data folder is loaded as the new design, while the name given
            // is SuggestedNewFilename under a folder named after SoftwareNameShort, not the
            // default file itself.
            Assert.Equal(DialogResult.Yes, menu.FileNew());
            Assert.Equal("<settings>file</settings>", host.Xml);
            Assert.True(host.InputFilenameIs_NewDefaultUnsaved);
            Assert.EndsWith(Path.Combine("TrialDesigner", "NewDesign.txt"), host.InputFileName);
            Assert.Empty(host.Mru);

            File.Delete(defaultFile);
            // With Default.txt gone, the embedded resource is used; two rounds, with Xml cleared
            // each time, show it is loaded again on every FileNew and not only once.
            for (int i = 0; i < 2; i++)
            {
                host.Xml = null;
                Assert.Equal(DialogResult.Yes, menu.FileNew());
                Assert.Equal("<settings>default</settings>", host.Xml);
                Assert.Equal("<p>default</p>", host.Html);
            }
            // Falling back to the embedded default shows no message.
            Assert.Empty(host.Messages);
        }

        [Fact]
        public void FileOpen_ByPath_HandsTheSplitContentsToTheHost_AndKeepsTheNameOnAnyFailure()
        {
            var host = new HostForm();
            var menu = new FileMenuUtils(host);
            string good = host.Write("good.txt", "<settings>1</settings>|<p>1</p>");

            // Opening by path hands both halves of the file to the host, takes the path as the
            // current name, clears the new-unsaved flag and adds the path to the recent list.
            Assert.Equal(DialogResult.Yes, menu.FileOpen_AndRead(strFileName: good));
            Assert.Equal("<settings>1</settings>", host.Xml);
            Assert.Equal("<p>1</p>", host.Html);
            Assert.Equal(good, host.InputFileName);
            Assert.False(host.InputFilenameIs_NewDefaultUnsaved);
            Assert.Equal(new[] { good }, host.Mru);

            string missing = Path.Combine(host.DataFilesPath, "missing.txt");
            string unparsable = host.Write("bad.txt", "no settings here");
            foreach (string bad in new[] { missing, unparsable })
            {
                // A missing file and an unparsable one both abort and leave the name of the file
                // already open.
                Assert.Equal(DialogResult.Abort, menu.FileOpen_AndRead(strFileName: bad));
                Assert.Equal(good, host.InputFileName);
            }
            // One message per failure; the second carries the split error.
            Assert.Equal(2, host.Messages.Count);
            Assert.Contains("No settings found.", host.Messages[1]);
            Assert.Single(host.Mru);

            // The saver's name was put back as well: Save writes to the file still open.
            host.Contents = "<settings>2</settings>|";
            Assert.Equal(DialogResult.Yes, menu.FileSave());
            Assert.Equal(host.Contents, File.ReadAllText(good));
        }

        [Fact]
        public void FileSave_WritesTheCurrentName_DataErrorsAbort_LockedFilesAreReported_BusyDoesNothing()
        {
            var host = new HostForm();
            var menu = new FileMenuUtils(host);
            string file = host.Write("design.txt", "<settings>1</settings>|");
            menu.FileOpen_AndRead(strFileName: file);

            host.Contents = "<settings>2</settings>|<p>2</p>";
            // Save writes exactly what the host returns and reports the target file through
            // PostSaveUpdate_OrErrorPresentation.
            Assert.Equal(DialogResult.Yes, menu.FileSave());
            Assert.Equal(host.Contents, File.ReadAllText(file));
            Assert.Equal(file, host.SavedTo);

            host.Contents = "<settings>3</settings>|";
            host.DataError = "Dose 3 is not a number.";
            // An error from the host aborts the save and shows that error as the whole message.
            Assert.Equal(DialogResult.Abort, menu.FileSave());
            Assert.Equal("Dose 3 is not a number.", Assert.Single(host.Messages));
            host.DataError = null;

            // FileShare.None keeps the file locked for the save; the save returns No and reports
            // the file as in use by an unknown application.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Equal(DialogResult.No, menu.FileSave());
            Assert.Contains("Appears to be being used by another application.", host.Messages[1]);
            Assert.Contains("could not be identified", host.Messages[1]);

            host.Busy = true;
            // While the host reports long calculations, all four commands return None.
            Assert.Equal(DialogResult.None, menu.FileNew());
            Assert.Equal(DialogResult.None, menu.FileOpen_AndRead(strFileName: file));
            Assert.Equal(DialogResult.None, menu.FileSave());
            Assert.Equal(DialogResult.None, menu.FileSaveAs());
        }

        [Fact]
        public void AFailedOpenOrACancelledNew_KeepsTheNewUnsavedFlag_SoSaveAsksForAName()
        {
            // A unique suggested name, so the final check cannot find a file left by another run.
            var host = new HostForm { SuggestedNewFilename = "New_" + Guid.NewGuid().ToString("N") + ".txt" };
            var menu = new FileMenuUtils(host);
            Assert.Equal(DialogResult.Yes, menu.FileNew());
            string suggested = host.InputFileName;

            // A failed Open keeps the new-unsaved flag.
            Assert.Equal(DialogResult.Abort, menu.FileOpen_AndRead(strFileName: host.Write("bad.txt", "no settings here")));
            Assert.True(host.InputFilenameIs_NewDefaultUnsaved);
            host.IsDirty = true;
            host.PromptAnswer = DialogResult.Cancel;
            // With unsaved changes and the prompt cancelled, FileNew returns Cancel and the flag
            // stays set.
            Assert.Equal(DialogResult.Cancel, menu.FileNew());
            Assert.True(host.InputFilenameIs_NewDefaultUnsaved);

            // The Save dialog is cancelled as soon as it shows.
            string title = null;
            // Because the design was never named, FileSave shows the Save As dialog; this timer
            // cancels it and records its title to prove it appeared.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                        if (f.Text.StartsWith("Save data file as")) { title = f.Text; f.DialogResult = DialogResult.Cancel; }
                };
                timer.Start();
                host.Contents = "<settings>2</settings>|";
                Assert.Equal(DialogResult.No, menu.FileSave());
            }
            Assert.NotNull(title);
            // The cancelled dialog leaves the suggested file unwritten.
            Assert.False(File.Exists(suggested));
        }
    }
}
