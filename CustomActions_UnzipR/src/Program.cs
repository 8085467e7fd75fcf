/*
 * Extracts R\MinimalR.zip, found under the directory passed as the first argument, into that same
 * R folder, and returns exit code 0 on success or 1 after printing any exception.
 */
using System;
using System.IO.Compression;
using System.IO;

namespace CustomActions_UnzipR
{
    class Program
    {
        static int Main(String[] args)
        {
            int retcode = 0;

            try
            {
                // A missing argument throws here, and the catch below turns that into exit code 1.
                var instDir = args[0].Trim();

                string zipFile = Path.Combine(instDir, @"R\MinimalR.zip");
                string outputFolder = Path.Combine(instDir, @"R\");

                // This overload throws if any extracted file already exists in the target folder.
                ZipFile.ExtractToDirectory(zipFile, outputFolder);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                retcode = 1;
            }
            return retcode;
        }
    }
}
