/*
 * Declares the members a file-menu helper needs from its host: file paths and names, document
 * state such as IsDirty and DataLastSavedTime, view serialization, user prompts and event logging.
 * Errors are passed in StringBuilder parameters, and user prompts return Windows Forms
 * DialogResult values.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace QUASARIX.Pelnovan.Utilities
{
    public interface IFileMenuHelper
    {
        string DataFilesPath { get; }
        string DefaultFileName { get; set; }
        string DefaultDataStreamPath { get; set; }
        string HomePath { get; }

        // from IDocMgr
        string SoftwareName();
        string SoftwareNameShort();
        string SoftwareName_ShortForMsgBox();
        string GetCurrentViewContentsAsString(ref StringBuilder sbError);
        // interaction with view 
        void DeserializeAndSetControls(StringBuilder sbXML, StringBuilder sbHTML, StringBuilder sbError, string strFileName);
        /// <summary>
        /// All three builders are passed by ref, so the implementation fills the caller's
        /// instances.
        /// </summary>
        void SeparateHTMLstringIntoXMLandHTML(string sFileContents, ref StringBuilder sbXML, ref StringBuilder sbHTML, ref StringBuilder sbError);
        void PostSaveUpdate_OrErrorPresentation(string strNameOfFileSavedTo, StringBuilder sbError);
        // interacting with docmgr
        DateTimeOffset DataLastSavedTime { get; set; }


        // needed by filemenuhelper
        bool IsCurrentDialogValidated();
        DialogResult PromptUser_AndSaveData_IfYes(string sSuffix);


        bool IsViewReadyForUse { get; set; }
        // fields controlled 
        bool IsDirty { get; }
        string InputFileName { get; set; }
        bool InputFilenameIs_NewDefaultUnsaved { get; set; }
        string SuggestedNewFilename { get; set; }



        // Interaction with GUI 
        void UpdateFilesOnMRU(string strNameToAdd);
        bool BusyDoing_LongCalculations();
        // interface with home page
        void LogEvent(string sEventMsg, string sEventType = "Information");
        void LogEventAndSendLast(string strMessage);
        DialogResult SendMessage(StringBuilder sbMsg);


    }
}
