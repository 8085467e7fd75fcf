using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace QUASARIX.Pelnovan.Utilities
{
    /// <summary>
    /// Save-as helper tied to a form and a current file. FullFileName changes only when the save
    /// dialog is accepted.
    /// </summary>
    public class WinformFileSaver
    {
        #region --DLL Imports --
        /// <summary>
        /// Used to flash the main window of a process that holds the file, drawing the user's eye
        /// to it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool FlashWindow(IntPtr hWnd, bool bInvert);
        #endregion --DLL Imports --

        #region --Properties --
        public Form LocalReferenceToForm { get; set; }

        #region --Saveable Properties--

        private string FileName { get; set; }
        /// <summary>
        /// Pairs of description|pattern; FilterIndex 1 (1-based) makes the .html pair the default.
        /// </summary>
        private string _sSimFileNameFilter = "Simulation files (*.html)|*.html|htm files (*.htm)|*.htm|All files (*.*)|*.*";

        public string FullFileName { get; set; }
        private string _strDefaultOutputName = "Default.html";
        public FileWriter fileWriter { get; set; }
        #endregion
        #endregion


        #region --Constructors--
        /// <summary>
        /// fi must not be null. FileName keeps only the name part and FullFileName the full path.
        /// </summary>
        public WinformFileSaver(Form localForm, FileInfo fi)
        {
            LocalReferenceToForm = localForm;
            FileName = fi.Name;
            FullFileName = fi.FullName;

            fileWriter = new FileWriter();
        }
        #endregion

        #region --File save methods--

        /// <summary>
        /// Writes only when the dialog returns OK. Cancel leaves both the disk and FullFileName
        /// unchanged, and write exceptions propagate.
        /// </summary>
        public void FileSaveAs(string strData, StringBuilder sbError)
        {
            //open a save file dialog
            if (GetNameDialog("Save simulation file as...", null) == DialogResult.OK)
            {
                //now actually save the file
                fileWriter.SaveData(FullFileName, strData);
            }
        }

        /// <summary>
        /// A null filter falls back to the simulation file filter.
        /// </summary>
        public void FileSaveAs(string strTitle, string strFilter, string strData, StringBuilder sbError)
        {
            //open a save file dialog
            if (GetNameDialog(strTitle, strFilter) == DialogResult.OK)
            {
                //now actually save the file
                fileWriter.SaveData(FullFileName, strData);
            }
        }

        /// <summary>
        /// Handles a locked file
        /// </summary>
        /// <param name="sbError">Error message builder</param>
        /// <param name="e">Exception which occurred</param>
        private void HandleLockedFile(StringBuilder sbError, IOException e)
        {
            // Builds a user message naming the locking processes. Wording follows the count: one
            // gives "The application which appears ... is", two gives "The applications which
            // appear ... are".
            sbError.AppendFormat("The file:{0}{1}{0}Appears to be being used by another application.{0}", Environment.NewLine, FileName);
            StringBuilder sbTech = new StringBuilder();
            try
            {
                // Lookup failures are caught and their details go under a technical section, so
                // building the message does not throw.
                List<Process> lockingProcesses = FileUtil.WhoIsLocking(FileName);
                if (lockingProcesses.Count > 0)
                {
                    sbError.AppendFormat("The application{0} which appear{1} to be using this file {2}:{3}",
                        lockingProcesses.Count > 1 ? "s" : string.Empty,
                        lockingProcesses.Count > 1 ? string.Empty : "s",
                        lockingProcesses.Count > 1 ? "are" : "is",
                        Environment.NewLine);
                    foreach (Process prc in lockingProcesses)
                    {
                        // Explorer is singled out because its name alone does not tell the user
                        // which window to close.
                        if (prc.ProcessName == "explorer")
                            sbError.AppendLine("     explorer: Likely Windows Explorer, probably due to the Preview Pane.");
                        else
                            sbError.AppendFormat("     {0}{1}", prc.ProcessName, Environment.NewLine);
                        //flash their windows, nervously...
                        FlashWindow(prc.MainWindowHandle, true);
                    }
                }
                else
                    sbError.AppendLine("However, no application using this file could be identified.");
            }
            catch (Exception ex)
            {
                sbError.AppendLine("However, the application(s) using this file could not be identified.");
                sbTech.Append(ex.ToString());
            }
            sbError.AppendLine("Please try exiting any application(s) which may be using this file, or choose another file name, and try again.");
            if (sbTech.Length > 0)
                sbError.AppendFormat("{0}Technical details follow:{0}{0}{1}{0}", Environment.NewLine, sbTech.ToString());
        }

        private DialogResult GetNameDialog(string sDialogTitle, string sFileFilter)
        {
            //need to make a file info object so we can get the routine directory
            //and also the file name (so they have an initial name).
            FileInfo fi = new FileInfo(FullFileName);
            //what directory are we saving to?
            string sMyPath = fi.DirectoryName.ToLower();
            //are we processing some default file? if so, override the output
            //directory
            string sDefaultPath = null;
            // ApplicationBase ends in a backslash and DirectoryName does not, so both are
            // lowercased and trimmed before comparing. For example, "C:\App\" becomes "c:\app",
            // which equals "C:\App" lowercased.
            sDefaultPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase.ToLower();
            sDefaultPath = sDefaultPath.TrimEnd("\\".ToCharArray());
            //open a save file dialog
            SaveFileDialog sfdFileSaveBox = new SaveFileDialog();
            //Run the dialog as a Yes/No/Cancel dialog, and default the
            //filter to the Input filter
            sfdFileSaveBox.Filter = sFileFilter == null ? this._sSimFileNameFilter : sFileFilter;
            sfdFileSaveBox.FilterIndex = 1;
            //automatically add extension to name
            sfdFileSaveBox.AddExtension = true;
            //provide the file name
            sfdFileSaveBox.FileName = fi.Name;
            //add a title
            sfdFileSaveBox.Title = sDialogTitle;
            // Left false, so the folder the user picked stays as the current directory for later
            // dialogs.
            bool bRestoreDirectory = false;
            //set the dir
            if (sMyPath == sDefaultPath)
            {//default path is listed, so override with user local settings
                // Files in the program folder steer the user to the per-user data folder instead.
                sfdFileSaveBox.InitialDirectory = Application.UserAppDataPath;
            }
            else
            {//default path is not listed, so must be a user directory,
                //use it as the directory
                sfdFileSaveBox.InitialDirectory = fi.DirectoryName;
            }
            //must let the user decide where to write the file in future
            sfdFileSaveBox.RestoreDirectory = bRestoreDirectory;
            //display the dialog and return the dialog value
            DialogResult objDialogResult = sfdFileSaveBox.ShowDialog(LocalReferenceToForm);
            if (objDialogResult == DialogResult.OK)
            {
                // Only an accepted dialog replaces the stored path.
                FullFileName = sfdFileSaveBox.FileName;
            }
            return objDialogResult;
        }

        #endregion
    }

    public class FileWriter
    {
        public FileWriter() { }

        public void SaveData(string strFileName, string strData)
        {
            // Overwrites any existing file and creates a missing one. Exceptions from the write
            // propagate to the caller.
            using (StreamWriter outfile = new StreamWriter(strFileName, append: false))
            {
                outfile.Write(strData);
            }
        }
    }
}
