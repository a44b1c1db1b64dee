using System;
using System.Diagnostics;
using System.IO;

namespace Talnelio.Common.CabHandler
{
    /// <summary>
    /// Extracts every file of a cabinet (.cab, .wsp, .xsn) into a folder, keeping the folder
    /// structure stored in the cabinet. The work is done by the cabextract program.
    /// </summary>
    public class CabFileExtractor : IDisposable
    {
        /// <summary>
        /// Extracts all files of cabFilePath into outputFolder.
        /// </summary>
        public static void ExtractFilesUsingCabInfo(string cabFilePath, string outputFolder)
        {
            using (var extractor = new CabFileExtractor())
            {
                extractor.ExtractFiles(cabFilePath, outputFolder);
            }
        }

        public void ExtractFiles(string cabFilePath, string outputFolder)
        {
            if (!File.Exists(cabFilePath))
                throw new FileNotFoundException("Cabinet file not found", cabFilePath);
            Directory.CreateDirectory(outputFolder);
            var startInfo = new ProcessStartInfo("cabextract", "-q -d \"" + outputFolder + "\" \"" + cabFilePath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException("Could not extract " + cabFilePath + ": " + error);
            }
        }

        public void Dispose()
        {
        }
    }
}
