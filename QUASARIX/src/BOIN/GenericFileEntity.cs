/*
 * Holds one file's name, type and content, keeping all content as a jagged byte array. Text is
 * stored as one UTF-8 byte row per line, and an image as a single row with the bytes
 * ImageConverter produced. The SetData and GetData overloads convert between that form and lists
 * of lines or Bitmap objects. TextData and the image properties expose the same bytes in other
 * shapes for data-contract serialization, while XmlSerializer skips those derived views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace BOIN
{
    [DataContract]
    public class GenericFileEntity
    {
        #region members

        private String _fileName;
        /// <summary>
        /// A text entity has one row per non-null source line; an image entity has exactly one row.
        /// </summary>
        private byte[][] _data;
        private FileTypes _fileType;
        #endregion

        #region attributes
        ///<summary>
        /// Gets / Sets the data byte array
        ///</summary>
        [DataMember]
        public byte[][] Data
        {
            get { return this._data; }
            set { this._data = value; ; }
        }


        ///<summary>
        /// Gets / Sets the file name
        ///</summary>
        [DataMember]
        public string FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        ///<summary>
        /// Gets / Sets FileType
        ///</summary>
        [DataMember]
        public FileTypes FileType
        {
            get { return this._fileType; }
            set { this._fileType = value; }
        }

        /// <summary>
        /// The getter decodes every non-null row, giving an empty array when Data is null. The
        /// setter ignores a null or empty array and leaves the existing data unchanged.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string[] TextData
        {
            // Text is encoded and decoded as UTF-8.
            get
            {
                string[] data;
                this.GetData(out data);
                return data;
            }
            set
            {
                //1. check
                if (value != null && value.Length > 0)
                {
                    List<String> textData = new List<string>();
                    textData.AddRange(value);

                    this.SetData(textData);
                }
            }
        }

        [DataMember]
        [XmlIgnore]
        public byte[] ImageDataAsByteArray
        {
            // Returns the first row whatever the FileType, so on a text entity it gives the first
            // line's bytes. Null Data throws NullReferenceException, and empty Data throws
            // IndexOutOfRangeException. The setter discards its value.
            get { return this._data[0]; }
            set { }
        }

        [DataMember]
        [XmlIgnore]
        public MemoryStream ImageDataAsMemoryStream
        {
            get
            {
                // Each read creates a new stream over the first row, so two reads do not share a
                // position and each stream is the caller's to dispose.
                return new MemoryStream(this._data[0]);
            }
            set
            {

            }
        }

        #endregion

        #region Methods

        public void SetData(List<String> lstFileData)
        {
            List<byte[]> bytes = new List<byte[]>();
            byte[] rowBytes;

            //1. The Loop
            foreach (String line in lstFileData)
            {
                // Null lines are skipped with a console note, so ["a", null, "b"] stores two rows
                // and later lines move up one position. A null list throws.
                if (line != null)
                {
                    //2. Get the text
                    rowBytes = System.Text.Encoding.UTF8.GetBytes(line);

                    //3. Add to list
                    bytes.Add(rowBytes);
                }
                else
                {
                    Console.WriteLine("I found a null string");
                }
            }//foreach

            //X0. Add the bytes to the Data member now!
            this.Data = bytes.ToArray();
        }

        public void SetData(Bitmap bmFileData)
        {
            List<byte[]> bytes = new List<byte[]>();
            ImageConverter imgConverter = new ImageConverter();
            // The whole bitmap is converted to one byte array and the Bitmap object itself is not
            // kept, so the caller may dispose it afterwards.
            byte[] retImageBytes = (byte[])imgConverter.ConvertTo(bmFileData, typeof(byte[]));

            //1. Add
            bytes.Add(retImageBytes);

            //2. Set data
            this.Data = bytes.ToArray();
        }

        public void GetData(out Bitmap bmFileData)
        {
            //1. holder
            Bitmap bmRetImage = null;

            // Requires Data to be non-null and non-empty. The Bitmap handed back is new and
            // belongs to the caller.
            if (this._data[0] != null)
            {
                ImageConverter imgConverter = new ImageConverter();

                //2. Byte array to a Bitmap!
                bmRetImage = (Bitmap)imgConverter.ConvertFrom(this._data[0]);
            }

            //3. Return
            bmFileData = bmRetImage;
        }

        public void GetData(out String[] saFileData)
        {
            #region all textual boiz come here!

            //1. Holder
            List<string> lstFileContent = new List<string>();

            // Null Data gives an empty array and null rows are skipped, which makes this the
            // reverse of SetData(List<String>) for the lines that were stored.
            if (this._data != null)
            {
                String strLine;

                foreach (byte[] row in this._data)
                {
                    if (row != null)
                    {
                        //2. Get the text from the array
                        strLine = System.Text.Encoding.UTF8.GetString(
                                  row, 0, row.Length);

                        //3. Add that line to return to the caller
                        lstFileContent.Add(strLine);
                    }
                }/* Foreach Loop */
            }
            //6. Return to the caller
            saFileData = lstFileContent.ToArray();
        }
            #endregion
        #region Nested Class - Enumeration for File Types


        /// <summary>
        /// eText is 0, so an entity whose FileType was never set counts as text; the others follow
        /// as 1 to 4.
        /// </summary>
        public enum FileTypes
        {
            eText = 0,
            eImage,
            eLogging,
            eRFile,
            eOther
        }


        #endregion

        #endregion
    }//Class
}//Namespace
