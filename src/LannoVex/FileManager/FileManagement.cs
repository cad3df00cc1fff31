/*
 * Manages where task documents and sync data are kept on the device. They go in a cache folder
 * under the system temp path and in per-database folders under the personal documents folder, both
 * named by TaskDocumentCacheStorageFolder. Lookups in CheckFileExist and GetTaskData try the temp
 * cache before the documents folder, and a name that resolves outside its folder, as judged by
 * IsInsideFolder, counts as not found. WriteSyncDataToFile stores incoming sync data in the
 * current database's documents subfolder and verifies it. HandleDataPerFile swaps a marker payload
 * for the bytes of the referenced file when sending. Many paths use Session's current dbName, so
 * that session state must be set before these helpers run.
 */
using System;
using System.Linq;
using System.Text;
using Brararia.AppTranslation;
using LannoVex.BL;
using LannoVex.DL;
using LannoVex.internalTable;
using LannoVex.SQLite;

namespace LannoVex.FileManager
{
    /// <summary>
    /// Holds no state, and instances exist only to reach the instance helpers GetTempFilePath and
    /// CheckOrBuildDocumentStorageFilePath, so Dispose has nothing to release.
    /// </summary>
    class FileManagement : IDisposable
    {
        /// <summary>
        /// Storage folder which will be contained in the TMP folder location, 
        /// APPLE TCP Sequence Process:
        /// DO NOT use other than this storage type at any time or the implementation on APPLE WindowsPhone devices fails! 
        /// Apple and its processing needs an storage direction inside the TMP folder on its device file system.
        /// </summary>
        public const string TaskDocumentCacheStorageFolder = "TaskDocumentCache";

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the temp path joined with the subfolder, creating the folder when missing. A
        /// creation failure is only logged by CreateDirectory, so the returned path may not exist.
        /// </summary>
        public string GetTempFilePath(string subFolderName)
        {
            var folderPath = System.IO.Path.GetTempPath();
            if (!DirectoryExists(folderPath, subFolderName))
            {
                //create it
                CreateDirectory(folderPath, subFolderName);
                return System.IO.Path.Combine(folderPath, subFolderName);
            }
            else
            {
                return System.IO.Path.Combine(folderPath, subFolderName);
            }
        }


        /// <summary>
        /// Each read ensures that DocumentPath/TaskDocumentCache and its dbName child exist, then
        /// returns the dbName child.
        /// </summary>
        internal static string BuildPrivateFolderDocumentPath
        {
            get
            {
                return System.IO.Path.Combine(GetCheckDbDocumentFolderForStorage(), Session.GetInstance().dbName);
            }
        }


        /// <summary>
        /// Joins the name to the current database's documents folder, creating that folder on the
        /// way if needed.
        /// </summary>
        internal static string BuildPathAndFileExtensionInPrivateFolder(string fileName)
        {
            return System.IO.Path.Combine(FileManagement.BuildPrivateFolderDocumentPath, fileName);
        }

        /// <summary>
        /// Deletes only the first match CheckFileExist reports. A copy in the temp cache is removed
        /// and a documents copy of the same name is left. Errors are logged, not thrown.
        /// </summary>
        internal static void TryToDeleteFile(string fileName)
        {
            try
            {
                var result = FileManagement.CheckFileExist(fileName);
                if (result.Exist)
                {
                    System.IO.File.Delete(result.CompleteFilePath);
                }
                return;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.FileManager, "TryToDeleteFile, exception:" + ex.Message);
            }
        }


        /// <summary>
        /// Searches the temp cache folder, which is not split by database, and then the current
        /// database's documents folder. Both folders are created as a side effect. A miss returns
        /// Exist false with null paths.
        /// </summary>
        internal static CheckFileResult CheckFileExist(string fileName)
        {
            //first search in TMP folder
            var tmpFolderPath = new FileManagement().GetTempFilePath(TaskDocumentCacheStorageFolder);
            var tmpFilePath = System.IO.Path.Combine(tmpFolderPath, fileName);
            // A name such as "..\x" leaves the folder and fails IsInsideFolder, so it is reported
            // as missing rather than read.
            if (IsInsideFolder(tmpFolderPath, tmpFilePath) && System.IO.File.Exists(tmpFilePath))
            {
                return new CheckFileResult() { Exist = true, CompleteFilePath = tmpFilePath, FileName = fileName, FolderPath = new FileManagement().GetTempFilePath(TaskDocumentCacheStorageFolder) };
            }

            // Reached only when the temp cache has no such file.
            var privateFilePath = FileManagement.BuildPathAndFileExtensionInPrivateFolder(fileName);
            //- could not find file in tmp folder, continue to search in sandboxed folder
            if (!IsInsideFolder(BuildPrivateFolderDocumentPath, privateFilePath) || !System.IO.File.Exists(privateFilePath))
            {
                //- not found
                return new CheckFileResult();
            }
            //- file found
            return new CheckFileResult() { Exist = true, CompleteFilePath = privateFilePath, FileName = fileName, FolderPath = BuildPrivateFolderDocumentPath };
        }

        /// <summary>
        /// Picks a subfolder of the personal folder by extension, ignoring case. ".txt", ".xml" and
        /// ".json" go to XMLDocuments and ".png" to Images, so "Report.JSON" lands in XMLDocuments.
        /// Any other extension leaves subFolder empty, and the file path is then directly in the
        /// personal folder.
        /// </summary>
        public static string GetPrivateDeviceFolder(string filename)
        {
            string extension = System.IO.Path.GetExtension(filename);
            string appFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string subFolder = "";

            if (extension != null)
            {
                switch (extension.ToLower())
                {
                    case ".txt":
                    case ".xml":
                    case ".json":
                        subFolder = "XMLDocuments";
                        break;
                    case ".png":
                        subFolder = "Images";
                        break;
                }
            }

            // With an empty subFolder this checks the personal folder itself, which Combine treats
            // as appFolder.
            if (DirectoryExists(appFolder, subFolder))
            {
                //- directory exists
                return System.IO.Path.Combine(appFolder, subFolder, filename);
            }
            //- create
            CreateDirectory(appFolder, subFolder);
            return System.IO.Path.Combine(appFolder, subFolder, filename);
        }

        /// <summary>
        /// Both paths are made absolute and the base gets exactly one trailing separator. A sibling
        /// such as /tmp/CacheX therefore does not pass as inside /tmp/Cache, and the folder itself
        /// does not count. The ordinal comparison is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            var basePath = System.IO.Path.GetFullPath(folderPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.Ordinal);
        }

        private static bool DirectoryExists(params string[] folderNames)
        {
            var retFile = System.IO.Path.Combine(folderNames);
            return System.IO.Directory.Exists(retFile);
        }

        /// <summary>
        /// Logs and returns false instead of throwing, and the callers here ignore the result.
        /// </summary>
        private static bool CreateDirectory(string folderPath, string folderName)
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folderPath, folderName));
                return true;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.FileManager, "CreateDirectory exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only a SYNCDATA message whose Data equals the fixed marker string is replaced by the
        /// bytes of FileName. Every other message is sent as the UTF-8 bytes of Data.
        /// </summary>
        internal static byte[] HandleDataPerFile(TcpTransferParameter content)
        {
            if (content.SubType == "SYNCDATA" && content.Data == "#?#?10000?#?#")
            {
                //- send as file transfer
                return FileManagement.GetTaskData(content.FileName);
            }
            return Encoding.UTF8.GetBytes(content.Data);
        }

        /// <summary>
        /// Same rule for a queued task whose Data is already bytes. They are decoded as UTF-8 only
        /// to compare with the marker, and otherwise returned unchanged.
        /// </summary>
        internal static byte[] HandleDataPerFile(SysSendingTask sendingTask)
        {
            if (sendingTask.SubType == "SYNCDATA" && Encoding.UTF8.GetString(sendingTask.Data) == "#?#?10000?#?#")
            {
                //- send as file transfer
                return FileManagement.GetTaskData(sendingTask.FileName);
            }
            return sendingTask.Data;
        }

        internal class CheckFileResult
        {
            public bool Exist { get; set; }
            public string CompleteFilePath { get; set; }
            public string FileName { get; set; }
            public string FolderPath { get; set; }
        }

        /// <summary>
        /// Tries three locations in turn and returns the first existing file's bytes. When none
        /// exists, it returns the UTF-8 text of a "could not find file" message instead of
        /// throwing, so callers send that text as the payload.
        /// </summary>
        private static byte[] GetTaskData(string fileName)
        {
            //- search in tmp folder and private folder
            {
                var checkFileResult = FileManagement.CheckFileExist(fileName);
                if (checkFileResult.Exist)
                {
                    return System.IO.File.ReadAllBytes(checkFileResult.CompleteFilePath);
                }
            }

            //- TMP folder location with DB_Path included
            {
                //- using old version of path (base, subFolderName)
                var tmp = System.IO.Path.GetTempPath();
                // A temp cache split by database name, which CheckFileExist does not look at.
                var tmpFolder = System.IO.Path.Combine(tmp, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName);
                if (IsInsideFolder(tmpFolder, System.IO.Path.Combine(tmpFolder, fileName)) && System.IO.File.Exists(System.IO.Path.Combine(tmp, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName)))
                {
                    return System.IO.File.ReadAllBytes(System.IO.Path.Combine(tmp, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName));
                }
            }

            //- private folder location with DB_Path included
            {
                var privateFolder = System.IO.Path.Combine(DocumentPath, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName);
                if (IsInsideFolder(privateFolder, System.IO.Path.Combine(privateFolder, fileName)) && System.IO.File.Exists(System.IO.Path.Combine(DocumentPath, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName)))
                {
                    return System.IO.File.ReadAllBytes(System.IO.Path.Combine(DocumentPath, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName));
                }
            }

            // For "a.xml" the payload reads "could not find file:a.xml.".
            return Encoding.UTF8.GetBytes("could not find file:" + fileName + ".");
        }

        /// <summary>
        /// Rejects null or empty data before anything is recorded. It then records the data in the
        /// sync database, checks existing file content, writes the file and verifies it. Any
        /// failure is logged and rethrown.
        /// </summary>
        internal static string WriteSyncDataToFile(string fileName, byte[] data)
        {
            try
            {
                if (data == null || data.Length == 0)
                {
                    throw new Exception("no data to write");
                }
                var ldb = LocalDatabaseSwitch.GetInstance(DatabaseType.Main);
                ldb.CreateSendingDataBackupEntryInSycDb(fileName, data);
                ldb.CheckExistingFileContent(true);

                // Building this path also creates the dbName folder, so WriteAllBytes has
                // somewhere to write.
                var privatePath = FileManagement.BuildPathAndFileExtensionInPrivateFolder(fileName);

                System.IO.File.WriteAllBytes(privatePath, data);

                // Rebuilt from DocumentPath and dbName, which are the same parts
                // BuildPrivateFolderDocumentPath uses, so the two paths are expected to match.
                var tmpFilePath = System.IO.Path.Combine(DocumentPath, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName);

                if (!tmpFilePath.Equals(privatePath))
                {
                    throw new Exception("Internal processing error: SYNCDATA local file exception, the path is incorrect to DocumentPath, no changes where registered!");
                }

                // Existence and size are checked after the write, and a failure on either throws
                // before fileName is returned.
                if (!System.IO.File.Exists(tmpFilePath))
                {
                    throw new Exception("Internal processing error: SYNCDATA local file exception, could not find local created file, no changes where registered!");
                }

                // 2048 bytes of data against a 2048-byte file passes, and any difference throws.
                if (data.LongCount() != (new System.IO.FileInfo(tmpFilePath)).Length)
                {
                    throw new Exception("Internal processing error: SYNCDATA local file exception, file length is not equal to source data length, no changes where registered!");
                }

                return fileName;
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.FileManager, "WriteSyncDataToFile exception:" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the file already exists with the same byte count. A missing file
        /// or a size difference rewrites the file from data and returns false. Content is not
        /// compared, so different bytes of equal length still return true. The dbName folder must
        /// exist, since WriteAllBytes creates no folders.
        /// </summary>
        internal static bool CheckFileContent(string fileName, byte[] data)
        {
            var tmpFilePath = System.IO.Path.Combine(DocumentPath, TaskDocumentCacheStorageFolder, Session.GetInstance().dbName, fileName);
            if (!System.IO.File.Exists(tmpFilePath))
            {
                System.IO.File.WriteAllBytes(tmpFilePath, data);
                //- SYNDATA error [sharedTask: 10000]
                //- maybe missing in 6.1.2.x and before.
                //- happend 2021-01-10 11:54:45 - load document from NR 61005 in task 10000 SyncDataFile 23779.xml
                Debugger.WriteLine(LoggingType.FileManager, "CheckFileContent found no existing SYNCDATA file, write it again");
                return false;
            }
            //- matched file size?
            if( (new System.IO.FileInfo(tmpFilePath)).Length != data.LongCount())
            {
                System.IO.File.WriteAllBytes(tmpFilePath, data);
                Debugger.WriteLine(LoggingType.FileManager, "CheckFileContent found existing SYNCDATA file but with different content size, write it again");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes one database's cache folder recursively, both under DocumentPath and under the
        /// temp path. Each part skips a missing folder and logs its own errors, so a failure in the
        /// first does not stop the second and nothing is thrown.
        /// </summary>
        internal static void DeleteDbCacheFolder(string dbName)
        {
            DeleteDbDocumentFolder(dbName);
            try
            {
                // Temp-side counterpart of the folder DeleteDbDocumentFolder removes.
                var tmpStorageFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), FileManagement.TaskDocumentCacheStorageFolder, dbName);

                if (!System.IO.Directory.Exists(tmpStorageFolder))
                {
                    return;
                }

                (new System.IO.DirectoryInfo(tmpStorageFolder)).Delete(true);
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.FileManager, "DeleteDBCacheFolder exception:" + ex.Message);
            }
        }

        private static void DeleteDbDocumentFolder(string dbName)
        {
            try
            {
                // Deleting this removes every file WriteSyncDataToFile stored for that database.
                var tmpStorageFolder = System.IO.Path.Combine(DocumentPath, FileManagement.TaskDocumentCacheStorageFolder, dbName);

                if (!System.IO.Directory.Exists(tmpStorageFolder))
                {
                    return;
                }
                var dir = new System.IO.DirectoryInfo(tmpStorageFolder);
                dir.Delete(true);
            }
            catch (Exception ex)
            {
                Debugger.WriteLine(LoggingType.FileManager, "DeleteDBCacheFolder exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Ensures DocumentPath/TaskDocumentCache and its dbName child exist, but returns the
        /// parent, because BuildPrivateFolderDocumentPath appends dbName itself.
        /// </summary>
        private static string GetCheckDbDocumentFolderForStorage()
        {
            string documentBasePath = new FileManagement().CheckOrBuildDocumentStorageFilePath(FileManagement.TaskDocumentCacheStorageFolder);

            //- Create also subfolder or folder
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(documentBasePath, Session.GetInstance().dbName)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(documentBasePath, Session.GetInstance().dbName));
            }

            return documentBasePath;
        }

        /// <summary>
        /// Works like GetTempFilePath, but rooted at DocumentPath instead of the temp path.
        /// </summary>
        private string CheckOrBuildDocumentStorageFilePath(string subFolderName)
        {
            var folderPath = FileManagement.DocumentPath;
            if (!DirectoryExists(folderPath, subFolderName))
            {
                //create it
                CreateDirectory(folderPath, subFolderName);
                return System.IO.Path.Combine(folderPath, subFolderName);
            }
            else
            {
                return System.IO.Path.Combine(folderPath, subFolderName);
            }
        }

        /// <summary>
        /// Resolved from the platform's personal folder on each read, and every documents-side path
        /// in this class starts from it.
        /// </summary>
        public static string DocumentPath
        {
            get
            {
                //- <= v6.1.2 had a bug for backup scenarios, CA000279
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
        }

        internal static void WriteTextToFile(string filePath, string content)
        {
            System.IO.File.WriteAllText(filePath, content);
        }

        internal static string ReadAllTextFromFile(string filePath)
        {
            return System.IO.File.ReadAllText(filePath);
        }


        /// <summary>
        /// The second existence check turns a folder that is still missing after creation into an
        /// exception with a fixed message.
        /// </summary>
        public static void CreateSubDirectoryIfNotExist(string directoryPath, string folderName)
        {
            var full = System.IO.Path.Combine(directoryPath, folderName);
            if (!System.IO.Directory.Exists(full))
            {
                System.IO.Directory.CreateDirectory(full);
            }
            if (!System.IO.Directory.Exists(full))
            {
                throw new Exception("could not create or find sub directory");
            }
        }

        /// <summary>
        /// Creates the parent first and then the dbName child. An empty dbName is rejected because
        /// Combine would then make the child the parent itself.
        /// </summary>
        public static void CheckBaseDocumentTaskDocumentCacheDbFolderExist(string dbName)
        {
            if (string.IsNullOrEmpty(dbName))
            {
                throw new Exception("DbName cannot be empty");
            }

            //- first
            CreateSubDirectoryIfNotExist(FileManagement.DocumentPath, TaskDocumentCacheStorageFolder);
            CreateSubDirectoryIfNotExist(System.IO.Path.Combine(FileManagement.DocumentPath, TaskDocumentCacheStorageFolder), dbName);
        }
    }
}
