/*
 * Packs the app's Personal folder recursively into a randomly named zip in the temp directory. It
 * reports each added file name through a callback and returns the archive's name, path and size in
 * MB, or the exception message. ZipFolder visits subfolders depth-first before adding the current
 * folder's own files, naming entries relative to the root. The _canceled flag is shared by the
 * recursion and the copy loop. CancelZipProcess sets it to stop further work, yet the archive is
 * still finished and returned with Success true.
 */
using System;
using System.IO;
using System.Linq;
using LannoVex.DL;
using LannoVex.Helper;
using LannoVex.internalTable;
using ICSharpCode.SharpZipLib.Zip;

namespace LannoVex.Extensions
{
    public class LocalAppDataZipperReturnValues
    {
        public bool Success { get; set; }
        public string CreatedFileName { get; set; }
        public double FileSizeInMB { get; set; }
        public string ExceptionMessage { get; set; }
        public string CreatedFilePathName { get; set; }
    }
    /// <summary>
    /// Zips the content of "Personal"
    /// </summary>
    public class LocalAppDataZipper
    {
        /// <summary>
        /// Format string with {0} for the file name, stored per run for use inside the recursion.
        /// </summary>
        protected string _processingText;
        private bool _canceled = false;

        public LocalAppDataZipperReturnValues CreateCompleteAppZipArchive(Action<string> currentGuiProcessFiles, String processingText)
        {
            // Reset so a cancel from an earlier run does not stop this one.
            _canceled = false;
            var filename = $"{Guid.NewGuid():N}.zip";
            _processingText = processingText;
            try
            {
                var folder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                var fileFullWithPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);

                using (var zipFileStream = File.Create(fileFullWithPath))
                using (var zipStream = new ZipOutputStream(zipFileStream))
                {
                    // Compression level 5 on SharpZipLib's 0–9 scale.
                    zipStream.SetLevel(5);
                    // If Personal has no parent directory, nothing is added and an empty archive
                    // is produced.
                    if (folder.Parent != null)
                    {
                        var parentFolderName = folder.FullName;
                        ZipFolder(parentFolderName, parentFolderName, zipStream, currentGuiProcessFiles);
                    }
                    zipStream.Finish();
                    zipStream.Close();
                }

                return new LocalAppDataZipperReturnValues
                {
                    Success = true, CreatedFileName = filename, CreatedFilePathName = fileFullWithPath, FileSizeInMB = ConvertBytesToMegabytes(new FileInfo(fileFullWithPath).Length)
                };
            }
            catch (Exception e)
            {
                try
                {
                    // Removes the partially written archive by its name in the temp folder.
                    DeleteZipFile(filename);
                }
                catch (Exception dex)
                {
                     Debugger.WriteLine("LocalAppDataZipper->CreateCompleteAppZipArchive, exception:{0}, stack:{1}", dex.Message, dex.StackTrace);
                }
                return new LocalAppDataZipperReturnValues {Success = false, ExceptionMessage = e.Message};
            }
        }

        public void DeleteZipFile(string filename)
        {
            try
            {
                var filefullwithpath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);
                if (System.IO.File.Exists(filefullwithpath))
                {
                    System.IO.File.Delete(filefullwithpath);
                }
            }
            catch (Exception e)
            {
                Debugger.WriteLine("LocalAppDataZipper->DeleteZipFile, exception:{0}, stack:{1}", e.Message, e.StackTrace);
            }
        }

        public void CancelZipProcess()
        {
            _canceled = true;
        }

        private static double ConvertBytesToMegabytes(long bytes)
        {
            // Shifting by 10 truncates to whole KiB, and dividing by 1024 gives MiB rounded to two
            // places. For example, 5,767,168 bytes become 5,632 KiB and then 5.5.
            return Math.Round((bytes >> 10) / 1024.0, 2);
        }

        protected void ZipFolder(string rootFolder, string currentFolder, ZipOutputStream zStream, Action<string> currentGuiProcessFiles)
        {
            // Subfolders are processed before this folder's files, so deeper entries come first in
            // the archive.
            var subFolders = Directory.GetDirectories(currentFolder);
            foreach (var folder in subFolders)
            {
                if(_canceled)
                    break;
                try
                {
                    // An inaccessible subfolder is logged and skipped, and the rest of the archive
                    // continues.
                    ZipFolder(rootFolder, folder, zStream, currentGuiProcessFiles);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Debugger.WriteLine("UnauthorizedAccessException ZipFolder. access denied. exception:{0}, stack:{1}", ex.Message, ex.StackTrace);
                }
            }
            // For root "/data/files" and current "/data/files/db" this gives "/db/". For the root
            // itself it gives "/".
            string relativePath = currentFolder.Substring(rootFolder.Length) + "/";
            try
            {
                // Existing .zip files are skipped; the suffix test is case-sensitive.
                var filesToZip = Directory.GetFiles(currentFolder).Where(s => !s.EndsWith(".zip", StringComparison.InvariantCulture));

                foreach (var file in filesToZip)
                {
                    if (_canceled)
                        break;
                    AddFileToZip(zStream, relativePath, file);
                    currentGuiProcessFiles.Invoke(string.Format(_processingText, Path.GetFileName(file)));
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Debugger.WriteLine("UnauthorizedAccessException ZipFolder. access denied. exception:{0}, stack:{1}",ex.Message, ex.StackTrace);
            }
        }

        private void AddFileToZip(ZipOutputStream zStream, String relativePath, string file)
        {
            byte[] buffer = new byte[4096];
            // At the root, relativePath "/" yields the bare file name. Deeper files keep the
            // leading slash, as in "/db/x.db".
            string fileRelativePath = (relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file);
            // The entry timestamp is the file's creation time, not its last write time.
            zStream.PutNextEntry(new ZipEntry(fileRelativePath) { DateTime = new FileInfo(file).CreationTime});
            using (FileStream fileStream = File.OpenRead(file))
            {
                int sourceBytes;
                do
                {
                    sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                    zStream.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0 && !_canceled);
            }
        }
    }
}
