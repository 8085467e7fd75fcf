using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


namespace QUASARIX.Pelnovan.Utilities
{
	/// <summary>
	/// Holds one current file path and wraps the open and save dialogs around it. Neither dialog
	/// accepts a file in a directory listed in DontSaveHere_Directories.
	/// </summary>
	public class FileSaverLoader
	{
		string _sFullFilenameToReadOrWrite;
		DataReaderWriter _dataReaderWriter;
		string _sDefaultFullFilename;

		[DllImport("user32.dll")]
		static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

		/// <summary>
		/// This is public, so callers can replace it. Both dialogs throw if it is null or empty.
		/// FilterIndex 1 selects its first description|pattern pair.
		/// </summary>
		public string _sSimFileNameFilter = "Simulation files (*.html)|*.html|htm files (*.htm)|*.htm|All files (*.*)|*.*";
		string _sSuggestedName_forNewFile = "MyApp_UntitledFile.html";

		public FileSaverLoader(string sFullFilenameToReadOrWrite, 
							   string sDefaultFullFilename, 
							   string sOwningSoftwareName,
							   string sOwningSoftwareName_Short,
							   string sOwningSoftwareName_ShortWithVersion,
							   string sSuggestedName_forNewFile,
							   List<string> lstDontSaveHere_Directories)
		{
			_sFullFilenameToReadOrWrite = sFullFilenameToReadOrWrite;
			_sDefaultFullFilename = sDefaultFullFilename;
			_dataReaderWriter = new DataReaderWriter();
			// There is no fallback data until a caller sets this, so ReadFromDisk rethrows when
			// the file cannot be opened.
			DefaultInputStream = null;
			OwningSoftwareName = sOwningSoftwareName;
			OwningSoftwareName_Short = sOwningSoftwareName_Short;
			OwningSoftwareName_ShortWithVersion = sOwningSoftwareName_ShortWithVersion;
			_sSuggestedName_forNewFile = sSuggestedName_forNewFile;
			DontSaveHere_Directories = lstDontSaveHere_Directories;
		}

		public string FullFileName
		{
			get{ return _sFullFilenameToReadOrWrite; }
			set{ _sFullFilenameToReadOrWrite = value; }
		}

		string ShortFileName
		{
			get{ return Path.GetFileName(_sFullFilenameToReadOrWrite); }
		}

		string FullFileDirectory
		{
			get{ return Path.GetDirectoryName( _sFullFilenameToReadOrWrite); }
		}

		public Stream DefaultInputStream
		{	get; set; }

		public List<string> DontSaveHere_Directories
		{ get; set; }

		/// <summary>
		/// OwningSoftwareName_Short becomes the subfolder name under Documents, so it must be set
		/// and not blank.
		/// </summary>
		string SugggestedInputFileLocation
		{
			get
			{
				if (string.IsNullOrEmpty(OwningSoftwareName_Short.Trim() ))
				{
					throw new Exception(MethodBase.GetCurrentMethod().Name + ": I need the OwningSoftwareName_Short, but it has not been set.");
				}
				return GetDocumentsFolder();
			}
		}

		public string OwningSoftwareName
		{
			private get; set;
		}
		public string OwningSoftwareName_Short
		{
			get;
			internal set;
		}
		public string OwningSoftwareName_ShortWithVersion
		{
			get;
			internal set;
		}

		/// <summary>
		/// sDirectory is a directory, compared as an exact, case-insensitive ordinal match.
		/// "C:\Data" matches "c:\data", but "C:\Data\Sub" does not.
		/// </summary>
		bool PathIsProhbited(string sDirectory)
		{
			bool boRetVal = false;
			foreach (string eachDontSaveHere in DontSaveHere_Directories )
			{
				if (String.Compare( sDirectory, eachDontSaveHere, StringComparison.OrdinalIgnoreCase) == 0)
				{
					boRetVal = true;
					break;
				}
			}
			return boRetVal;
		}

		DialogResult GetFilename_ViaSaveFileDialog( ref string sLocalFullFileName)
		{
			/*********************/
			//  PRECONDITION: 
			//  If sLocalFullFileName is not empty, it must be a path+filename.
			//     This param shall be used as:  a) the file to be selected for saving if 'OK' is clicked, or
			//                                   b) as the suggested file to save to, if none was selected.
			//  
			//  If sLocalFullFileName is empty, let user choose
			//  
			//  POSTCONDIITION:
			//  If function returns 'Yes', then we return a path+filename to be saved to.
			//  This path+filename may be the same as the input we passed in, but not if
			//  the user selected a different file.
			//
			//  The user is prevented from saving stuff to prohibited directories.
			//
			//  If function returns something besides 'Yes', do not use sLocalFullFileName.

			string sLocalFileName = Path.GetFileName(sLocalFullFileName);
			string sLocalInitDir = Path.GetDirectoryName(sLocalFullFileName);

			SaveFileDialog saveFileDialog = new SaveFileDialog();

			// If the file filter is null or empty, report it as an error.

			if (string.IsNullOrEmpty(_sSimFileNameFilter))
			{
				StringBuilder sbError = new StringBuilder();
				sbError.AppendLine("File Filter provided is either null or empty");                
				throw new ArgumentNullException(sbError.ToString());
			}
			saveFileDialog.Filter = _sSimFileNameFilter;

			saveFileDialog.FilterIndex = 1;
			saveFileDialog.AddExtension = true;
			saveFileDialog.FileName = sLocalFileName;
			saveFileDialog.Title = "Save data file as...    " + OwningSoftwareName;

			DialogResult dlgResult = System.Windows.Forms.DialogResult.None;
			bool boIsBadPath = true;
			do		// loop until valid choice, or cancel
			{
				// When the check reports sLocalInitDir, the dialog opens in the program's
				// Documents subfolder instead.
				if (PathIsProhbited(sLocalInitDir))
				{
					saveFileDialog.InitialDirectory = SugggestedInputFileLocation;                         
				}
				else
				{
					saveFileDialog.InitialDirectory = sLocalInitDir;
				}
				// With false, the process current directory stays wherever the user last browsed.
				saveFileDialog.RestoreDirectory = false;

				// The folder is created first so the dialog can open in it on first use. A
				// failure, such as an empty path, is only written to the console.
				try
				{
					System.IO.Directory.CreateDirectory(saveFileDialog.InitialDirectory);
				}
				catch (Exception eX)
				{
					Console.WriteLine("Failed trying to create directory (" + saveFileDialog.InitialDirectory + "), non-fatal. " + Environment.NewLine + eX.ToString()); 
				}

				dlgResult = saveFileDialog.ShowDialog();
				if( dlgResult == System.Windows.Forms.DialogResult.OK)
				{					
					string sSelectedPath = Path.GetDirectoryName(saveFileDialog.FileName);
					if( !PathIsProhbited(sSelectedPath))
					{
						sLocalFullFileName = saveFileDialog.FileName;
						boIsBadPath = false; // exit loop
					}
					else
					{
						boIsBadPath = true;
						MessageBox.Show("The file '" + saveFileDialog.FileName + "' is not a valid choice." + Environment.NewLine + Environment.NewLine + "Please choose a different path+filename.",
							OwningSoftwareName_ShortWithVersion);
						//continues looping
					}
				}
			}
			while ( boIsBadPath  && dlgResult != System.Windows.Forms.DialogResult.Cancel );     
									
			// Callers test for Yes, so OK is mapped to Yes. On Cancel, sLocalFullFileName keeps
			// its input value.
			dlgResult = (dlgResult == DialogResult.OK) ? DialogResult.Yes : dlgResult;   // We used to use either "OK" or "Yes"
			saveFileDialog.Dispose();

			return dlgResult;  
		}

		DialogResult GetFilename_ViaOpenFileDialog(ref string sLocalFullFileName)
		{
			// PRECONDITION:  If sLocalFullFilename is not empty, it must be a 
			// path+filename.  This param shall be used as the suggested 
			// directory to read from, if not empty.
			// If sLocalFullFileName is empty, let user choose.
			//
			// POSTCONDITION:  
			// If function returns "Yes", then we return a path+filename to be read.  
			// This path+filename may be the same as the input we passed in, but not if the 
			// user selected a different file.

			string sLocalFileName = Path.GetFileName(sLocalFullFileName);
			string sLocalInitDir = Path.GetDirectoryName(sLocalFullFileName);

			OpenFileDialog openFileDialog = new OpenFileDialog();

			// If the file filter is null or empty, report it as an error.

			if (string.IsNullOrEmpty(_sSimFileNameFilter))
			{
				StringBuilder sbError = new StringBuilder();
				sbError.AppendLine("File Filter provided is either null or empty");
				throw new ArgumentNullException(sbError.ToString());
			}
			else
			{
				openFileDialog.Filter = _sSimFileNameFilter;
			}

			openFileDialog.FilterIndex = 1;
			openFileDialog.AddExtension = true;
			openFileDialog.FileName = sLocalFileName;
			openFileDialog.Title = "Open file ...    " + OwningSoftwareName;

			DialogResult dlgResult = System.Windows.Forms.DialogResult.None;
			bool boIsBadPath = true;
			do		// loop until valid choice, or cancel
			{
				if (PathIsProhbited(sLocalInitDir))
				{
					openFileDialog.InitialDirectory = SugggestedInputFileLocation;
				}
				else
				{
					openFileDialog.InitialDirectory = sLocalInitDir;
				}
				openFileDialog.RestoreDirectory = false;

				try
				{
					System.IO.Directory.CreateDirectory(openFileDialog.InitialDirectory);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}

				dlgResult = openFileDialog.ShowDialog();
				if (dlgResult == System.Windows.Forms.DialogResult.OK)
				{
					string sSelectedPath = Path.GetDirectoryName(openFileDialog.FileName);
					if (!PathIsProhbited(sSelectedPath))
					{
						sLocalFullFileName = openFileDialog.FileName;
						boIsBadPath = false; // exit loop
					}
					else
					{
						boIsBadPath = true;
						MessageBox.Show("The file '" + openFileDialog.FileName + "' is not a valid choice." + Environment.NewLine + Environment.NewLine + "Please choose a different path+filename.",
							OwningSoftwareName_ShortWithVersion);
						//continues looping
					}
				}
			}
			while (boIsBadPath && dlgResult != System.Windows.Forms.DialogResult.Cancel);

			dlgResult = (dlgResult == DialogResult.OK) ? DialogResult.Yes : dlgResult;   // We used to use either "OK" or "Yes"
			openFileDialog.Dispose();

			return dlgResult;  
			  
		}

		/// <summary>
		/// Returns false only when the user cancels the dialog. Read failures go into sbError while
		/// the method still returns true. FullFileName changes only when a file is chosen.
		/// </summary>
		public bool FileOpen( StringBuilder sbFileContents, StringBuilder sbError, bool boGetFileNameViaDialog)
		{
			sbError.Clear();

			bool boRetVal = true;

			if (boGetFileNameViaDialog)
			{
				string sFullFSName = this.FullFileName;
				DialogResult dlgResult = GetFilename_ViaOpenFileDialog(ref sFullFSName );
				if ( DialogResult.Yes == dlgResult)
				{
					this.FullFileName = sFullFSName;
					boRetVal = true;
				}
				else
				{
					boRetVal = false;
				}
			}

			if(boRetVal == true)
			{
				// There is no default stream here, so a file that cannot be opened throws out of
				// this call.
				_dataReaderWriter.ReadFromDisk( FullFileName, null, sbFileContents, sbError );
			}
			return boRetVal;
		}

		/// <summary>
		/// Writes to FullFileName, or asks for a name through FileSaveAs when its folder is
		/// prohibited. Yes means written; a file held by another program gives Abort, reported in
		/// sbError.
		/// </summary>
		public DialogResult FileSave(string sData, StringBuilder sbError)
		{
			if (PathIsProhbited(FullFileDirectory))
			{
				return FileSaveAs(sData, sbError);
			}
			try
			{
				_dataReaderWriter.Save(FullFileName, sData);
			}
			catch (IOException)
			{
				GetMessageAbout_LockedFile(FullFileName, sbError);
				return DialogResult.Abort;
			}
			return DialogResult.Yes;
		}

		/// <summary>
		/// Asks for a name and writes to it; FullFileName becomes that name only once it is
		/// written. Cancel leaves all as it was.
		/// </summary>
		public DialogResult FileSaveAs(string sData, StringBuilder sbError)
		{
			string sFullFSName = this.FullFileName;
			DialogResult dlgResult = GetFilename_ViaSaveFileDialog(ref sFullFSName);
			if (DialogResult.Yes == dlgResult)
			{
				try
				{
					_dataReaderWriter.Save(sFullFSName, sData);
					this.FullFileName = sFullFSName;
				}
				catch (IOException)
				{
					GetMessageAbout_LockedFile(sFullFSName, sbError);
					dlgResult = DialogResult.Abort;
				}
			}
			return dlgResult;
		}

		/// <summary>
		/// Reads the default data. On success, FullFileName is pointed at the suggested new-file
		/// name in the Documents subfolder rather than at the default file. Exceptions, including a
		/// blank OwningSoftwareName_Short, are appended to sbError, which is not cleared first.
		/// </summary>
		public void ReadDefaultFile(StringBuilder sbFileContents, StringBuilder sbError)
		{
			try
			{
				_dataReaderWriter.ReadFromDisk(_sDefaultFullFilename, DefaultInputStream, sbFileContents, sbError);
			    FullFileName = Path.Combine(SugggestedInputFileLocation, _sSuggestedName_forNewFile);
			}
			catch (Exception eX)
			{
				sbError.AppendFormat( "While attempting to read the Default File the following occurred:{0}{0}{1}{0}",Environment.NewLine, eX.ToString() );
			}
		} //ReadDefaultFile

		/// <summary>
		/// Appends a user-facing message naming the processes that hold the file. Errors from the
		/// lookup are appended last, as technical details.
		/// </summary>
		void GetMessageAbout_LockedFile(string sFullFileName, StringBuilder sbError)
		{
			sbError.AppendFormat("The file:{0}{1}{0}Appears to be being used by another application.{0}", Environment.NewLine, sFullFileName );

			StringBuilder sbExtraInfo = new StringBuilder();
			try
			{
				List<Process> lstProcs = FileUtil.WhoIsLocking(sFullFileName);
				int iNumProcs = lstProcs.Count;
				if (iNumProcs > 0)
				{
					// With one process the text reads "The application which appears to be using
					// this file is:". With two it reads "The applications which appear to be using
					// this file are:".
					sbError.AppendFormat("The application{0} which appear{1} to be using this file {2}:{3}",(lstProcs.Count > 1) ? "s" : string.Empty, (lstProcs.Count > 1) ? string.Empty : "s", (lstProcs.Count > 1) ? "are" : "is", Environment.NewLine);
					foreach (Process eachP in lstProcs)
					{
						if (eachP.ProcessName == "explorer")
						{
							sbError.AppendLine("     explorer: Likely Windows Explorer, probably due to the Preview Pane.");
						}
						else
						{
							sbError.AppendFormat("     {0}{1}", eachP.ProcessName, Environment.NewLine);
						}
						// Flashing each process's main window helps the user find the program to
						// close.
						FlashWindow(eachP.MainWindowHandle, true);
					}
				}
				else
				{
					sbError.AppendLine("However, no application using this file could be identified.");
				}
			}
			catch (Exception eX)
			{
				sbError.AppendLine("However, the application(s) using this file could not be identified.");
				sbExtraInfo.Append(eX.ToString());
			}
			sbError.AppendLine("Please try exiting any application(s) which may be using this file, or choose another file name, and try again.");
			if (sbExtraInfo.Length > 0)
			{
				sbError.AppendFormat("{0}Technical details follow:{0}{0}{1}{0}" , Environment.NewLine, sbExtraInfo.ToString());
			}
		} //GetMessageAbout_LockedFile

		/// <summary>
		/// Returns Documents\OwningSoftwareName_Short. In an RDP session it uses the client's drive
		/// share if it exists: "C:\Users\me\Documents" becomes "\\tsclient\C\Users\me\Documents".
		/// </summary>
		string GetDocumentsFolder()
		{
			string sDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			// See if we're on WindowsTerminalServices.  If so, there may be a local shared mount we can show the user
			string sSessionName = Environment.GetEnvironmentVariable("SessionName");
			if (!String.IsNullOrEmpty(sSessionName) && sSessionName.ToLower().Contains("rdp-"))
			{
				string sTSClientMount = Path.Combine(@"\\tsclient", sDocuments.Replace(@":", ""));
				if (System.IO.Directory.Exists(sTSClientMount))
				{
					sDocuments = sTSClientMount;
				}
			}
			return Path.Combine(sDocuments, OwningSoftwareName_Short);
		}
	} //class
} //namespace
