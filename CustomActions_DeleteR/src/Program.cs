/*
 * Deletes the R folder and everything in it under the directory given as the first argument;
 * returns 0 on success or if the folder is absent, else prints the exception and returns 1.
 */
using System;
using System.IO;

namespace CustomActions_DeleteR
{
    class Program
    {
        static int Main(string[] args)
        {
            int ret = 0;
            try {
                // 0 => SetupDir
                string SetupDir = args[0];
                Console.WriteLine($"CustomActions_DeleteR.Main  TargetDir: {SetupDir}");
                // Trim drops spaces around the argument before R is appended.
                string FullDir = Path.Combine(SetupDir.Trim(), @"R\");
                Console.WriteLine($"FullDir: {FullDir}");
                DirectoryInfo di = new DirectoryInfo(FullDir);

                if (di.Exists)
                {
                    di.Delete(true);
                }
            }catch(Exception ex) {
                Console.WriteLine(ex.ToString());
                // A missing argument also ends here with 1.
                ret = 1;
            }
            return ret;
        }
    }
}
