/*
 * Reads a whole text file into a caller's StringBuilder, falling back to an optional default
 * stream when the file cannot be opened or read, and writes a string to a file. ReadFromDisk opens
 * the file and hands the reader to ReadInputFile_FromStreamReader. It retries on the default
 * stream only if that first read reported errors. Read errors are returned through sbErrors rather
 * than thrown.
 */
using System;
using System.IO;
using System.Text;

namespace QUASARIX.Pelnovan.Utilities
{
    public class DataReaderWriter
	{

        public DataReaderWriter()
        {
        }

		public void Save( string strOutputLocation, string strData)
		{
			// Passing false overwrites an existing file rather than appending, and a missing file
			// is created.
			using (StreamWriter writer = new StreamWriter(strOutputLocation, false))
			{
				writer.Write(strData);
			}
		}

		public void ReadFromDisk(string strReadFromLocation, 
								 Stream strmDefaultDataStream, 
								 StringBuilder sbFileContents, 
								 StringBuilder sbErrors)
		{
			StreamReader myStrmRead = null;
			try
			{
				try
				{
				myStrmRead = new StreamReader( strReadFromLocation );
				}
				catch
				{
					// With no default stream to fall back on, an open failure propagates to the
					// caller.
					if (strmDefaultDataStream == null)
					{
						//rethrow
						throw;
					}
					else
					{
						//Fall through to usage of default data

						myStrmRead = null;

					}
				}
				StringBuilder sbReadErrors = new StringBuilder();
				if (myStrmRead != null)
				{
					FileInfo fiInfo = new System.IO.FileInfo(strReadFromLocation);
				}

				bool boFirstReadFailed = false;
				if (myStrmRead != null)
				{
					// The out parameter replaces sbReadErrors, so only errors from the latest read
					// are seen.
					ReadInputFile_FromStreamReader(myStrmRead, sbFileContents, out sbReadErrors);
					boFirstReadFailed = (sbReadErrors.Length > 0);
				}

				if ((boFirstReadFailed || (myStrmRead == null)) && (strmDefaultDataStream != null))
				{
					//Fall through to usage of default data, from its start and left open for the next read;
					//a file opened but not read is closed first
					if (myStrmRead != null) myStrmRead.Close();
					strmDefaultDataStream.Position = 0;
					// leaveOpen stops the closing of this reader from closing the caller's stream,
					// and resetting Position first lets the same stream be read again on a later
					// call.
					myStrmRead = new StreamReader(strmDefaultDataStream, Encoding.UTF8, true, 1024, leaveOpen: true);
					ReadInputFile_FromStreamReader(myStrmRead, sbFileContents, out sbReadErrors);
					if (sbReadErrors.Length > 0)
					{
						sbReadErrors.AppendLine("Failed to read the default file from this assembly's default stream, AND from user-provided filename.");
					}
				}

				// After a successful default read sbReadErrors is empty, so a failed file read
				// followed by a good fallback reports nothing.
				if (sbReadErrors.Length > 0)
				{
					sbErrors.Append("\nThis does not appear to be a valid input file for this program.\n");
					sbErrors.Append(sbReadErrors.ToString());
				}
			}
			finally
			{
				if (myStrmRead != null)
				{
					// The default stream was read with leaveOpen, so it stays open for later reads.
					myStrmRead.Close();
				}
			}
		}

		public void ReadInputFile_FromStreamReader(StreamReader myStrmReader,
													StringBuilder sbFileContents,
													out StringBuilder sbLocalError)
		{
			// A fresh builder on each call means an empty result signals success.
			sbLocalError = new StringBuilder();

			try
			{
				sbFileContents.Append(myStrmReader.ReadToEnd());
			}
			catch (OutOfMemoryException eX)
			{
				sbLocalError.AppendFormat("Insufficient system resources available to read file. {0}{0} {1}", Environment.NewLine, eX.ToString());
			}
			catch (IOException ioEx)
			{
				sbLocalError.AppendFormat("IO exception has occurred while attempting to read file. {0}{0} {1}", Environment.NewLine, ioEx.ToString());
			}
			catch (Exception ex)
			{
				sbLocalError.AppendFormat("Exception occurred while attempting to read file. {0}{0} {1}", Environment.NewLine, ex.ToString());
			}
		} //ReadInputFile_FromStreamReader
    }
}
