/*
 * Scans a directory, and optionally its subdirectories, for files created after a given run time.
 * It loads each file into a GenericFileEntity and sorts the results into three lists: text and
 * image entities, log entities, and failed or unknown ones. ReadFiles clears those lists and the
 * per-type counters, then ProcessDirectory walks the tree and hands each path to ReadFile.
 * ReadFile picks the type from FileTypesDictionary by the lower-cased extension and reads either
 * lines or a bitmap. A read error inside ReadFile does not propagate; its message becomes an
 * eOther entity. SaveFile writes an entity back out according to its type, and AddGenericEntity
 * puts an entity into one of the lists by a type the caller gives.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


namespace BOIN
{
    /// <summary>
    /// This class is a doer class as far as processing certain files. Interface:
    /// 1. ReadFiles(string RootDirectory, DateTime dtRunDate, bool boRecurseIntoSubfolders)
    /// 2. ReadFile(string filePath)
    /// </summary>

    public class FileProcessor
    {
        /// <summary>
        /// Text and image entities share this list, so consumers tell them apart by FileType.
        /// </summary>
        private List<GenericFileEntity> _lsEntity;
        /// <summary>
        /// Receives entities whose extension is not in FileTypesDictionary and entities built from
        /// a caught read exception; each carries one message line as its data.
        /// </summary>
        private List<GenericFileEntity> _lsFailedFileEntity;
        private List<GenericFileEntity> _lsLoggingFileEntity;
        /// <summary>
        /// ReadFiles zeroes these counters. ReadFile increments them as it loads each file, and
        /// AddGenericEntity increments the text and image counts for entities passed to it. A
        /// direct ReadFile call outside ReadFiles also adds to them.
        /// </summary>
        private int _totalTextFiles;
        private int _totalImageFiles;
        private int _totalLogFiles;

        /// <summary>
        /// Text and image files read by the last ReadFiles.
        /// </summary>
        public IReadOnlyList<GenericFileEntity> FileEntities { get { return _lsEntity.AsReadOnly(); } }

        /// <summary>
        /// Files of the last ReadFiles that failed to read or are of an unknown type.
        /// </summary>
        public IReadOnlyList<GenericFileEntity> FailedFileEntities { get { return _lsFailedFileEntity.AsReadOnly(); } }

        /// <summary>
        /// Log files read by the last ReadFiles.
        /// </summary>
        public IReadOnlyList<GenericFileEntity> LoggingFileEntities { get { return _lsLoggingFileEntity.AsReadOnly(); } }

        #region mapping between extension and file type

        /// <summary>
        /// Keys use the default case-sensitive comparer, and ReadFile looks them up with an
        /// extension it has already lower-cased and stripped of dots. Any key added here must
        /// therefore be lowercase and dotless, e.g. "tif" and not ".TIF". Replacing this dictionary
        /// changes how later ReadFile calls classify files.
        /// </summary>
        public Dictionary<string, GenericFileEntity.FileTypes> FileTypesDictionary { get; set; }

        #endregion

        public FileProcessor()
        {
            #region file mapping

            // Each extension maps to exactly one type; Dictionary.Add throws if the same key is
            // added twice.
            this.FileTypesDictionary = new Dictionary<string, GenericFileEntity.FileTypes>();
            this.FileTypesDictionary.Add("csv", GenericFileEntity.FileTypes.eText);
            this.FileTypesDictionary.Add("txt", GenericFileEntity.FileTypes.eText);
            this.FileTypesDictionary.Add("dat", GenericFileEntity.FileTypes.eText);
            this.FileTypesDictionary.Add("log", GenericFileEntity.FileTypes.eLogging);
            this.FileTypesDictionary.Add("jpg", GenericFileEntity.FileTypes.eImage);
            this.FileTypesDictionary.Add("png", GenericFileEntity.FileTypes.eImage);
            this.FileTypesDictionary.Add("gif", GenericFileEntity.FileTypes.eImage);

            #endregion

            //1. ReadFile Set
            _lsEntity = new List<GenericFileEntity>();
            _lsFailedFileEntity = new List<GenericFileEntity>();
            _lsLoggingFileEntity = new List<GenericFileEntity>();
        }

        /// <summary>
        /// Get all the files in the specified directory (root)
        /// and subdir (when recursive)
        /// </summary>
        public void ReadFiles(string RootDirectory, DateTime dtRunDate, bool boRecurseIntoSubfolders = false)
        {
            // The lists are cleared rather than replaced, so read-only views already taken from
            // FileEntities and the other properties stay attached to the same lists and show the
            // new run's results.
            if (_lsEntity != null)
            {
                _lsEntity.Clear();
            }

            if (_lsFailedFileEntity != null)
            {
                _lsFailedFileEntity.Clear();
            }

            if (_lsLoggingFileEntity != null)
            {
                _lsLoggingFileEntity.Clear();
            }

            this._totalTextFiles = 0;
            this._totalImageFiles = 0;
            this._totalLogFiles = 0;

            // Nothing here catches exceptions from listing directories, so those reach the caller
            // of ReadFiles; per-file read errors are absorbed inside ReadFile.
            ProcessDirectory(RootDirectory, dtRunDate, boRecurseIntoSubfolders);
        }

        /// <summary>
        /// adding the new file entity
        /// </summary>
        /// <param name="entity"></param>
        public void AddGenericEntity(GenericFileEntity entity, GenericFileEntity.FileTypes eType)
        {
            #region until we build the generic iXLSEntity

            List<GenericFileEntity> lsGenericToUse = null;

            // Text and image both go to _lsEntity and bump their own counters. Log entities go to
            // the logging list without touching _totalLogFiles. eOther and eRFile fall to the
            // default and land in the failed list.
            switch (eType)
            {
                case GenericFileEntity.FileTypes.eText:
                    this._totalTextFiles++;
                    lsGenericToUse = _lsEntity;
                    break;
                case GenericFileEntity.FileTypes.eImage:
                    this._totalImageFiles++;
                    lsGenericToUse = _lsEntity;
                    break;
                case GenericFileEntity.FileTypes.eLogging:
                    lsGenericToUse = _lsLoggingFileEntity;
                    break;
                default:
                    lsGenericToUse = _lsFailedFileEntity;
                    break;
            }//switch

            lsGenericToUse.Add(entity);

            #endregion
        }
        /// <summary>
        /// Process all files in the directory passed in, recurse on any directories 
        /// that are found, and process the files they contain.
        /// </summary>
        /// <param name="targetDirectory"></param>
        /// <param name="boRecurseIntoSubfolders"></param>
        private void ProcessDirectory(string targetDirectory, DateTime dtRunDate, bool boRecurseIntoSubfolders = false)
        {
            // A missing directory is skipped without error, leaving the lists as they are.
            if (Directory.Exists(targetDirectory))
            {
                // Subdirectories are walked depth-first before this directory's own files, so
                // entities from deeper folders appear in the lists ahead of those from their
                // parent.
                if (boRecurseIntoSubfolders)
                {
                    //1. Get the dirs in scope
                    string[] saDirectoryEntries = Directory.GetDirectories(targetDirectory);

                    //2. If directory exists then loop through and process
                    if (saDirectoryEntries.Length > 0)
                    {
                        foreach (string directoryName in saDirectoryEntries)
                        {
                            //3. Recurse
                            ProcessDirectory(directoryName, dtRunDate, boRecurseIntoSubfolders);
                        }
                    }
                }

                // Only files whose local creation time is strictly later than dtRunDate are read;
                // a file created exactly at dtRunDate is skipped.
                String[] files = Directory.GetFiles(targetDirectory).Where(x => Directory.GetCreationTime(x) > dtRunDate).ToArray();
                foreach (String fileName in files)
                {
                    //1. Do the I/O
                    GenericFileEntity entity = this.ReadFile(fileName);
                    // ReadFile returns null when the path no longer exists, e.g. a file deleted
                    // between listing and reading; such files are simply skipped.
                    if (entity != null)
                    {
                        // Routing here uses the entity's own FileType and does not go through
                        // AddGenericEntity, so counters change only inside ReadFile.
                        if (entity.FileType == GenericFileEntity.FileTypes.eOther)
                        {
                            _lsFailedFileEntity.Add(entity);
                        }
                        else if (entity.FileType == GenericFileEntity.FileTypes.eLogging)
                        {
                            _lsLoggingFileEntity.Add(entity);
                        }
                        else
                        {
                            _lsEntity.Add(entity);
                        }
                    }
                }//foreach
            }//if (Directory.Exists)
        }

        /// <summary>
        /// Do File I/O here, and create the GenericFileEntity. This part is to read a file from a directory specified.
        /// </summary>
        /// <param name="filePath"></param>
        public GenericFileEntity ReadFile(string filePath)
        {
            //1. Holder
            GenericFileEntity retFile = null;

            //2. Exists?
            if (File.Exists(filePath))
            {
                //3. Instantiate
                FileInfo fInfo = new FileInfo(filePath);
                // ToLower and then TrimStart turn "Data.TXT" into "txt". A file without an
                // extension gives "", which matches no key and becomes eOther.
                string extension = fInfo.Extension.ToLower();

                #region remove . from extension

                extension = extension.TrimStart(new char[] { '.' });

                #endregion

                try
                {
                    #region do the IO part of things here

                    #region determine file type
                    GenericFileEntity.FileTypes eFileType;

                    if (!this.FileTypesDictionary.TryGetValue(extension, out eFileType))
                    {
                        eFileType = GenericFileEntity.FileTypes.eOther;
                    }

                    #endregion

                    // If an extension is mapped to eRFile in FileTypesDictionary, no case below
                    // matches it, so retFile stays null and ProcessDirectory skips the file.
                    switch (eFileType)
                    {
                        case GenericFileEntity.FileTypes.eText:
                        case GenericFileEntity.FileTypes.eLogging:
                            //1. File Content
                            using (FileStream fStream = new FileStream(filePath,
                                                                       FileMode.OpenOrCreate,
                                                                       FileAccess.Read))
                            {
                                //2. Stream It
                                String line = String.Empty;
                                // Lines are collected without their terminators; SetData then
                                // stores each one as UTF-8 bytes, one row per line, so an empty
                                // file gives an entity with zero rows.
                                List<String> lsLines = new List<string>();

                                // A StreamReader built from a stream alone decodes as UTF-8 unless
                                // a byte order mark says otherwise.
                                using (StreamReader srReader = new StreamReader(fStream))
                                {
                                    if (srReader != null)
                                    {
                                        while ((line = srReader.ReadLine()) != null)
                                        {
                                            lsLines.Add(line);
                                        }
                                    }
                                }

                                //3. instantiate the GenericFileEntity
                                retFile = new GenericFileEntity();
                                retFile.FileName = fInfo.Name;
                                retFile.SetData(lsLines);
                                retFile.FileType = eFileType;

                                #region increment the corr. attribute of the FileProcessor class :-)

                                // Text and log files share this whole path and differ only in the
                                // stored FileType and in which counter is bumped.
                                if (eFileType == GenericFileEntity.FileTypes.eLogging)
                                {
                                    this._totalLogFiles++;
                                }
                                else
                                {
                                    this._totalTextFiles++;
                                }

                                #endregion
                            }//using
                            break;
                        // Constructing a Bitmap from a file that is not a valid image throws, and
                        // the catch below turns that into an eOther entity.
                        case GenericFileEntity.FileTypes.eImage:
                            //1.Create the Bitmap here!
                            Bitmap bmImg = new Bitmap(filePath);

                            if (bmImg != null)
                            {
                                //2.  Instantiate the GenericFileEntity
                                retFile = new GenericFileEntity();
                                retFile.FileName = fInfo.Name;
                                retFile.SetData(bmImg);
                                retFile.FileType = eFileType;

                                //3. Dispose from memory
                                this._totalImageFiles++;
                                // SetData already holds the image as bytes, so disposing here
                                // releases the bitmap and its hold on the source file.
                                bmImg.Dispose();
                            }
                            break;
                        // Unknown extensions are never opened; the entity carries a fixed one-line
                        // message instead of file content.
                        case GenericFileEntity.FileTypes.eOther:
                            {
                                //1. create temporary lines collection
                                List<String> lsMessageLines = new List<string>();
                                string line = "File extension is not known to the program.";
                                lsMessageLines.Add(line);

                                //2. instantiate the GenericFileEntity
                                retFile = new GenericFileEntity();
                                retFile.FileName = fInfo.Name;
                                retFile.SetData(lsMessageLines);
                                retFile.FileType = GenericFileEntity.FileTypes.eOther; ;
                            }
                            break;
                    }

                    #endregion
                }
                catch (Exception e)
                {
                    //1. Instantiate the GenericFileEntity without data, and set the file name!
                    List<String> lsMessageLines = new List<string>();
                    // The exception message becomes the single data line, so failed reads look
                    // like unknown-type entities and both end up in the failed list.
                    String strErrLine = e.Message;
                    lsMessageLines.Add(strErrLine);

                    retFile = new GenericFileEntity();
                    retFile.FileName = fInfo.Name;
                    retFile.SetData(lsMessageLines);
                    retFile.FileType = GenericFileEntity.FileTypes.eOther;
                }//catch
            }

            //4. Return
            return retFile;

        }//Method:ReadFile

        #region Method SaveFile

        /// <summary>
        /// Does nothing for a null entity or one without a file name. eOther entities match no case
        /// in the switch, so nothing is written for them.
        /// </summary>
        public void SaveFile(string path, GenericFileEntity entity)
        {
            if (entity != null && !String.IsNullOrEmpty(entity.FileName))
            {
                #region variables
                // FileName is combined with path as it is. ReadFile stores only the bare name, so
                // saved files land directly in path.
                String strFullFilePath = Path.Combine(path, entity.FileName);
                #endregion

                #region IO Implementation

                switch (entity.FileType)
                {
                    // Text, log and eRFile entities are written through a StreamWriter opened with
                    // append set to true. An existing file keeps its content and gets the lines
                    // added at its end.
                    case GenericFileEntity.FileTypes.eText:
                    case GenericFileEntity.FileTypes.eLogging:
                    case GenericFileEntity.FileTypes.eRFile:
                        {
                            //1. Output
                            StreamWriter stOut = new StreamWriter(
                                                 strFullFilePath,
                                                 true);
                            //2. Create output array of Content
                            string[] saContent;
                            // Every line, including the last, is followed by "\n" on any platform,
                            // so stored lines "a" and "b" are written as "a\nb\n".
                            string strDelimiter = "\n";
                            entity.GetData(out saContent);

                            //3. Write that content!
                            foreach (String sLine in saContent)
                            {
                                stOut.Write(sLine);
                                stOut.Write(strDelimiter);
                            }//Write

                            //4. Flush it!
                            stOut.Flush();
                            stOut.Close();
                        }
                        break;
                    case GenericFileEntity.FileTypes.eImage:
                        {
                            //1. Get the file to save
                            Bitmap bmToSave;
                            // GetData builds a new Bitmap from the stored bytes. A null first row
                            // gives a null bitmap, and an entity with no rows throws.
                            entity.GetData(out bmToSave);

                            //2. Save the file to the specified Path
                            bmToSave.Save(strFullFilePath);
                        }
                        break;
                }//Switch
                #endregion
            }//Not Null

        }//Method:SaveFile

        #endregion
    }//Class:FileProcessor
}//Namespace
