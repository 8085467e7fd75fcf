using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

namespace QUASARIX.Pelnovan.Utilities
{
    #region --Class for Helping with Collections of Files and MRU --

    /// <summary>
    /// Runs the File menu commands against the host form and a FileSaverLoader. Every command does
    /// nothing and returns None while the form reports long calculations.
    /// </summary>
    public class FileMenuUtils
    {
        #region -- Declarations --
        private IFileMenuHelper _mainFormRef;
        private FileSaverLoader _fileSaveDialog;
        #endregion

        #region --Constructors--
        /// <summary>
        /// The saver is built right away, so the form must already supply paths, names and the
        /// resource name.
        /// </summary>
        public FileMenuUtils(IFileMenuHelper mainFormRef)
        {
            _mainFormRef = mainFormRef;
            ConstructWinformFileSaverAndLoadDefaultFileStream();
        }
        #endregion

        #region --Private Properties--
        private IFileMenuHelper Frm
        {
            get { return _mainFormRef; }
            set { _mainFormRef = value; }
        }

        #endregion

        #region --Private Methods--
        /// <summary>
        /// This function constructs a winform filesaver object.
        /// 
        /// Winform file savers have two purposes: to save files and to open them. This also
        /// sets the default input stream from the embedded resource stream.
        /// </summary>
        private void ConstructWinformFileSaverAndLoadDefaultFileStream()
        {
            string sUserPath = Frm.DataFilesPath;
            string sInputFileFullPath = System.IO.Path.Combine(sUserPath, Frm.InputFileName);
            string strDefaultSaveFileFullPath = System.IO.Path.Combine(sUserPath, Frm.DefaultFileName);
            List<string> lstDontSaveHere_Directories = new List<string>() { Frm.HomePath };
            _fileSaveDialog = new FileSaverLoader(sInputFileFullPath,
                                                      strDefaultSaveFileFullPath,
                                                      Frm.SoftwareName(),
                                                      Frm.SoftwareNameShort(),
                                                      Frm.SoftwareName_ShortForMsgBox(),
                                                      Frm.SuggestedNewFilename,
                                                      lstDontSaveHere_Directories);

            Frm.LogEvent("Attempting to Construct Default InputData Stream from Embedded Resource", "Information");

            // The resource is looked up in the host form's assembly. An unknown resource name gives
            // a null stream without reaching the catch, so DefaultInputStream can be null after
            // either branch.
            try
            {
                string sDefaultInputDataName = Frm.DefaultDataStreamPath;
                _fileSaveDialog.DefaultInputStream = Frm.GetType().Assembly.GetManifestResourceStream(sDefaultInputDataName);
                Frm.LogEvent("Constructing Default InputData Stream from Embedded Resource was SUCCESSFUL", "Information");
            }
            catch (Exception)
            {
                Frm.LogEvent("Loading default input data from Embedded Resource has failed.", "ERROR");
                _fileSaveDialog.DefaultInputStream = null;
            }
        }
        #endregion

        #region -- File Menu Methods -- (These handle user events)
        /// <summary>
        /// This function handles Saving the current file
        /// </summary>
        /// <returns>Returns the value of the Save dialog</returns>
        public DialogResult FileSave()
        {
            //setup a return value
            DialogResult dlgRetVal = DialogResult.None;
            //if we are NOT busy with a long calculation, then...
            if (!Frm.BusyDoing_LongCalculations())
            {
                //if the input file name is the new default, call FileSaveAs instead
                if (Frm.InputFilenameIs_NewDefaultUnsaved)
                {
                    // A document started by File New has no user file name yet, so Save goes
                    // through Save As to ask for one.
                    dlgRetVal = FileSaveAs();
                }
                else
                {
                    //create a string builder to hold any errors
                    StringBuilder strError = new StringBuilder();
                    //actually get the data we want to write to disk
                    string dataToWrite = Frm.GetCurrentViewContentsAsString(ref strError);
                    //if there are no GetData errors, then...
                    if (!string.IsNullOrEmpty(dataToWrite))
                    {
                        //setup a return string builder
                        StringBuilder sbError = new StringBuilder();
                        //save the file
                        dlgRetVal = _fileSaveDialog.FileSave(dataToWrite, sbError);
                        //if the file save worked, then...
                        if (dlgRetVal == DialogResult.Yes)
                        {
                            //clear the return string builder
                            sbError.Clear();
                            //Actually show the output, and do additional file and UI updates
                            Frm.PostSaveUpdate_OrErrorPresentation(_fileSaveDialog.FullFileName, sbError);
                        }
                        else
                        {
                            // Any saver result other than Yes, including a cancel, is reported as
                            // No; a failure the saver described goes to the host.
                            dlgRetVal = DialogResult.No;
                            if (sbError.Length > 0)
                            {
                                Frm.LogEvent(sbError.ToString(), "Error");
                                Frm.SendMessage(sbError);
                            }
                        }
                    }

                    //if there was any error building the data to write to disk.
                    if (strError.Length > 0)
                    {
                        // An error while building the data overrides the save result with Abort.
                        // Empty data with no error saves nothing and leaves None.
                        Frm.LogEvent(strError.ToString(), "Error");
                        Frm.SendMessage(strError);
                        dlgRetVal = DialogResult.Abort;
                    }
                }
            }
            //return value
            dlgRetVal = dlgRetVal == DialogResult.OK ? DialogResult.Yes : dlgRetVal;
            // Contract: Yes saved, No not saved, Abort data error, None busy or nothing to save.
            return dlgRetVal;
        }

        /// <summary>
        /// This function handles saving the curent file as a new file
        /// </summary>
        /// <returns>Returns the value of the Save dialog</returns>
        public DialogResult FileSaveAs()
        {
            //setup a return value
            DialogResult dlgRetVal = DialogResult.None;
            //if we are NOT busy with a long calculation, then...
            if (!Frm.BusyDoing_LongCalculations())
            {
                //create a string builder to hold any errors
                StringBuilder strError = new StringBuilder();

                //actually get the data we want to write to disk
                string dataToWrite = Frm.GetCurrentViewContentsAsString(ref strError);
                //if the data is valid...
                if (!string.IsNullOrEmpty(dataToWrite))
                {
                    //setup a return string builder
                    StringBuilder sbError = new StringBuilder();
                    //save the file as
                    dlgRetVal = _fileSaveDialog.FileSaveAs(dataToWrite, sbError);
                    //if the file save worked
                    if (dlgRetVal == DialogResult.Yes)
                    {
                        //clear the return string builder
                        sbError.Clear();
                        //Actually show the output, and do additional file and UI updates
                        Frm.PostSaveUpdate_OrErrorPresentation(_fileSaveDialog.FullFileName, sbError);
                    }
                    else
                    {
                        // Cancel or failure in the saver is reported as No; a failure the saver
                        // described goes to the host.
                        dlgRetVal = DialogResult.No;
                        if (sbError.Length > 0)
                        {
                            Frm.LogEvent(sbError.ToString(), "Error");
                            Frm.SendMessage(sbError);
                        }
                    }
                }
                //if there was any error building the data to write to disk.
                if (strError.Length > 0)
                {
                    Frm.LogEvent(strError.ToString(), "Error");
                    Frm.SendMessage(strError);
                    // A data-building error forces Abort over any save result.
                    dlgRetVal = DialogResult.Abort;
                }
            }
            //return value
            dlgRetVal = dlgRetVal == DialogResult.OK ? DialogResult.Yes : dlgRetVal;
            return dlgRetVal;
        }

        /// <summary>
        /// This function handles creating a new file
        /// </summary>
        /// <returns>Returns the value of the Save dialog</returns>
        public DialogResult FileNew()
        {
            //setup a return value
            DialogResult dlgRetVal = DialogResult.None;
            //if we are NOT busy with a long calculation, then...
            if (!Frm.BusyDoing_LongCalculations())
            {
                //load the default data
                dlgRetVal = FileOpen_AndRead(boOpenDefaultFile: true);
            }
            // Loads the default data; FileOpen_AndRead marks it unsaved only when the load succeeds,
            // so the next Save asks for a name, and a cancelled or failed New keeps the flag.
            return dlgRetVal;
        }

        /// <summary>
        /// This function handles reading the current file, or opening a new file, 
        /// or reading from a particular file.
        /// </summary>
        /// <param name="boOpenDefaultFile">Open the default file?</param>
        /// <param name="strFileName">File to open</param>
        /// <returns>Return's the result of file read and load</returns>
        public DialogResult FileOpen_AndRead(bool boOpenDefaultFile = false, string strFileName = null)
        {
            //set return result
            DialogResult dlgReturnResult = DialogResult.None;
            //create an old filename place holder
            string strOldFileName = _fileSaveDialog.FullFileName;
            //if we are NOT busy with a long calculation, then...
            if (!Frm.BusyDoing_LongCalculations())
            {
                //setup and initialized return value
                StringBuilder sbError = new StringBuilder();
                // Returns None without loading when the current dialog fails validation.
                try
                {
                    //IF: the current dialog is not validated. This should be done automatically on dialog transition.
                    if (!Frm.IsCurrentDialogValidated())
                    {
                        //return with return value as None
                        return DialogResult.None;
                    }

                    //IF: the view is dirty, then allow for opening and saving of files.
                    if (Frm.IsDirty)
                    {
                        // If the user cancels the save prompt, the current data stays loaded and
                        // Cancel is returned.
                        dlgReturnResult = Frm.PromptUser_AndSaveData_IfYes("before loading a new file");
                        //return if user cancels.
                        if (dlgReturnResult == DialogResult.Cancel)
                        {
                            return dlgReturnResult;
                        }
                    }

                    StringBuilder sbOutput = new StringBuilder();
                    //set file read successfully to true initially
                    bool fileReadSuccess = true;
                    //let's see what the user wants to do...
                    if (!boOpenDefaultFile)
                    {   //open a file other than the default input file
                        // An explicit path, such as an entry from the recent-files list, opens
                        // without the dialog. The previous name is kept so it can be put back if
                        // reading fails.
                        bool boFilePath = !string.IsNullOrEmpty(strFileName);
                        if (boFilePath)
                        {//save the old file name, then set the new file name for reading
                            strOldFileName = _fileSaveDialog.FullFileName;
                            _fileSaveDialog.FullFileName = strFileName;
                        }

                        //if we are reading ANY file (ESP. for --RECENTLY USED FILES-- or a MISSING one), then fileReadsuccess should still be true.
                        fileReadSuccess = _fileSaveDialog.FileOpen(sbOutput, sbError, boGetFileNameViaDialog: !boFilePath);
                        // Cancel in the Open dialog leaves all as it was.
                        if (!fileReadSuccess)
                        {
                            return DialogResult.Cancel;
                        }
                        //IF: the read failed, then...
                        if ((sbError.Length > 0) && boFilePath)
                        {
                            //restore the original file name
                            _fileSaveDialog.FullFileName = strOldFileName;
                        }
                    }
                    else
                    {   //Open Default file
                        // The default data comes from the embedded stream and is marked unsaved
                        // once it is loaded, so Save later asks for a name.
                        _fileSaveDialog.ReadDefaultFile(sbOutput, sbError);
                    }

                    //if file read without error, then...
                    if ((sbError.Length == 0) & fileReadSuccess)
                    {//Register MRU file and parse the html string into xml and the raw input data (html display).
                        // The file holds XML settings and display HTML together, and they must be
                        // split apart before deserializing.
                        StringBuilder sbXML = new StringBuilder();
                        StringBuilder sbRawInputHTMLBody = new StringBuilder();
                        Frm.SeparateHTMLstringIntoXMLandHTML(sbOutput.ToString(), ref sbXML, ref sbRawInputHTMLBody, ref sbError);
                        //report errors and throw exception
                        if (sbError.Length > 0)
                        {
                            string sErr = "Error encountered while attempting to parse incoming string in to XML and HTML. Potentially invalid file. SEE BELOW:" + Environment.NewLine + Environment.NewLine + sbError.ToString();
                            Frm.LogEvent(sErr, "Error");
                            // This throw goes to the catch below, which reports it and leaves
                            // sbError non-empty, so the failure path after it runs.
                            throw new ArgumentException(sErr);
                        }

                        //set IsViewReadyForUse to false so that changes won't propagate
                        Frm.IsViewReadyForUse = false;

                        //dialog callbacks should not run while this performed        
                        Frm.DeserializeAndSetControls(sbXML, sbRawInputHTMLBody, sbError, _fileSaveDialog.FullFileName);
                    }

                    //IF THE FILE WAS UNABLE TO BE READ CLEANLY, OR PARSED BY OUR CODE...
                    else if (sbError.Length > 0)
                    {//The input data could not be read from file: FILENAME.  Details:
                        // Reports read errors; parse and deserialize errors reach the user through
                        // the catch.
                        StringBuilder sErr = new StringBuilder();
                        sErr.AppendFormat("The input data could not be read from file: ' {0} {1}{1} {2}", _fileSaveDialog.FullFileName, Environment.NewLine, sbError.ToString());
                        Frm.SendMessage(sErr);
                        Frm.LogEvent(sErr.ToString(), "Error");
                    }
                }
                    //IF WE CAUGHT AN UNHANDLED ERROR
                catch (Exception e)
                {
                    Frm.LogEvent("In " + MethodBase.GetCurrentMethod().Name + ", an error was caught while reading the input file and displaying it: " + e.ToString(), "Error");
                    //in some cases (DOM errors, security errors, .NET errors, whatever we can try and recover so we can process errors and feed this back to the gui, and allow user to recover).
                    StringBuilder sbErr = new StringBuilder();
                    // The catch swaps in a new builder holding the exception text followed by the
                    // earlier errors.
                    sbErr.AppendFormat("An error was caught while reading the input file and displaying it: {0}{1}", Environment.NewLine, e.ToString()).Append(Environment.NewLine).Append(sbError.ToString());
                    sbError.Clear();
                    sbError = sbErr;
                    Frm.SendMessage(sbError);
                    Frm.LogEvent(sbError.ToString(), "Error");
                }

                // Commits the file name only when no error was recorded. Only user files go on the
                // recent-files list, never the default data.
                if (sbError.Length == 0)
                {
                    //set the new default unsaved flag
                    Frm.InputFilenameIs_NewDefaultUnsaved = boOpenDefaultFile;
                    //Actually update the inputdata file name
                    Frm.InputFileName = _fileSaveDialog.FullFileName;
                    if (!boOpenDefaultFile)
                    {
                        //Update the MRU with the current full file name
                        Frm.UpdateFilesOnMRU(_fileSaveDialog.FullFileName);
                    }
                }
                else
                {
                    // Puts back the name held before this open.
                    _fileSaveDialog.FullFileName = strOldFileName;
                    Frm.LogEvent(sbError.ToString(), "Error");
                }
                // Returns Abort on any error and OK otherwise; OK is mapped to Yes below.
                dlgReturnResult = sbError.Length == 0 ? DialogResult.OK : DialogResult.Abort;
            }
            else
            {
                dlgReturnResult = DialogResult.None;
            }
            //our winForms host sometimes doesn't like the DialogResult.OK
            dlgReturnResult = dlgReturnResult == DialogResult.OK ? DialogResult.Yes : dlgReturnResult;
            return dlgReturnResult;
        }
        #endregion
    }

    #endregion --Class for Helping with Collections of Files and MRU --
}
