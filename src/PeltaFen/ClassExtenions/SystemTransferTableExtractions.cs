/*
 * Holds the data a remote supporter can request from the device and builds a directory tree of the
 * device's files. GetFileStructureTree walks the user's personal folder and the temp folder
 * recursively and hangs both under one synthetic root. Each tree node carries directory data or
 * file data, and a directory's Nodes list holds its files first and then its subdirectories.
 * SystemTransferTableExtractions and AllDataForDirectImport only group results so they can be
 * serialized and sent in one reply.
 */
using LannoVex.internalTable;
using LannoVex.Version_Management;
using System.Collections.Generic;
using System.IO;

namespace PeltaFen.ClassExtenions
{
    /// <summary>
    /// Holds the sending, receiving and HTTP tracking rows read from the Sync database, plus the
    /// first user setup row read from the Main database, which is null when that table is empty.
    /// </summary>
    internal class SystemTransferTableExtractions
    {
        public List<SysSendingTask> SystemSendingTasks { get; set; }
        public List<SysReceivingTask> SystemReceivingTasks { get; set; }
        public List<SysTransferTracking> SystemHttpTransferTasks { get; set; }
        public SysUserSetup Setup { get; set; }
    }

    internal class LocalFileSystemTree
    {
        /// <summary>
        /// Returns a root named "Main" with an empty FullName and exactly two children: the
        /// personal-folder tree first, then the temp-folder tree. An exception from either walk
        /// escapes to the caller before any root is built.
        /// </summary>
        public static DeviceFileSystemTreeNode GetFileStructureTree()
        {
            DeviceFileSystemTreeNode docPath = FileStructureTree(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            DeviceFileSystemTreeNode tmpPath = FileStructureTree(System.IO.Path.GetTempPath());
            DeviceFileSystemTreeNode retVal = new DeviceFileSystemTreeNode();
            retVal.DirectoryInfo = new CustomDirectoryInfo { Name = "Main", FullName = "", Nodes = new List<DeviceFileSystemTreeNode>() };
            retVal.DirectoryInfo.Nodes.Add(docPath);
            retVal.DirectoryInfo.Nodes.Add(tmpPath);
            return retVal;
        }
        /// <summary>
        /// Builds the node for sourceFolder by adding one file node per file and then one recursive
        /// subtree per subdirectory, so the whole hierarchy below the folder ends up in memory. An
        /// unreadable directory anywhere below makes the Directory calls throw, and the partial
        /// tree is discarded.
        /// </summary>
        private static DeviceFileSystemTreeNode FileStructureTree(string sourceFolder)
        {
            DirectoryInfo di = new DirectoryInfo(sourceFolder);
            DeviceFileSystemTreeNode retVal = new DeviceFileSystemTreeNode() {DirectoryInfo = new CustomDirectoryInfo { Name = di.Name, FullName = di.FullName, Nodes = new List<DeviceFileSystemTreeNode>() } };
            var filesInDir = System.IO.Directory.GetFiles(sourceFolder);

            foreach (var currentFile in filesInDir)
            {
                FileInfo fi = new FileInfo(currentFile);
                retVal.DirectoryInfo.Nodes.Add(new DeviceFileSystemTreeNode {FileInfo = new CustomFileInfo { Name = fi.Name, LastAccessTimeUtc = fi.LastAccessTimeUtc, LastWriteTimeUtc = fi.LastWriteTimeUtc, Length = fi.Length } });
            }

            foreach (var directory in System.IO.Directory.GetDirectories(sourceFolder))
            {
                retVal.DirectoryInfo.Nodes.Add(FileStructureTree(directory));
            }
            return retVal;
        }
    }

    /// <summary>
    /// In the nodes built here, only one of the two properties is set: DirectoryInfo for a folder
    /// and FileInfo for a file.
    /// </summary>
    internal class DeviceFileSystemTreeNode
    {
        public CustomDirectoryInfo DirectoryInfo { get; set; }
        public CustomFileInfo FileInfo { get; set; }
    }

    internal class CustomDirectoryInfo
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public List<DeviceFileSystemTreeNode> Nodes { get; set; }
    }

    /// <summary>
    /// Has no full path, so a file's location comes only from the directory node whose Nodes list
    /// contains it.
    /// </summary>
    internal class CustomFileInfo
    {
        public string Name { get; set; }
        public long Length { get; set; }
        public System.DateTime LastWriteTimeUtc { get; set; }
        public System.DateTime LastAccessTimeUtc { get; set; }
    }

    /// <summary>
    /// Combines the table snapshot, file tree, platform information and raw log entries into one
    /// object.
    /// </summary>
    internal class AllDataForDirectImport
    {
        public SystemTransferTableExtractions SystemTransferTableExtractions { get; set; }
        public DeviceFileSystemTreeNode DeviceFileSystemTreeNode { get; set; }
        public DeviceVersionInformation DeviceVersionInformation { get; set; }
        public List<byte[]> Log { get; set; }
    }
}
